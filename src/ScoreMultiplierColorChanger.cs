using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// Changes the overall color of the gameplay screen
/// based on the current multipler.
/// </summary>
public class ScoreMultiplierColorChanger : MonoBehaviour {
	public event EventHandler CurrentColorChanged;

	public Color CurrentColor {
		get {
			return this.currentColor;
		}
		private set {
			if (this.currentColor == value) {
				return;
			}

			this.currentColor = value;

			if (this.CurrentColorChanged != null) {
				this.CurrentColorChanged(this, EventArgs.Empty);
			}
		}
	}
	public Color poorColor = Color.red;
	public Color badColor = Color.magenta;
	public Color okColor = Color.yellow;
	public Color goodColor = Color.green;
	public Color onFireColor = Color.gray;
	public Color practiceModeColor = Color.cyan;
	public Color noFeedbackToUserColor = Color.gray;
	public Color32 minigameModeColor = new Color32(15, 94, 150, 255);
	public Color sheetMusicColor;

	public float fadeSpeed = 2.0f; //How fast the screen fade progresses per second
	public float currentFade = 1.0f; //How much we've faded, between 0 and 1

	private Color currentColor; //What color we are using now
	private Color targetColor; //What color we want to use
	private Color fadeStartColor; //What color we started the fade from

	private GameplayStatusNotifierUI notifierUI;

	void Start()
	{
		this.targetColor = this.goodColor; //To fool "CurrentColor" to think it should be fading always at the start
		MainGameplayController.OnPracticeModeEnabled += this.OnModeChanged;
		OnboardingManager.OnOnboardingModeChanged += this.OnModeChanged;
		AdLessonController.OnNoUserFeedbackChanged += this.OnModeChanged;
		MiniGameMain.GameplayGameChanged += this.ScoreCalculator_MultiplierChanged;
		// The wait for ScoringHandler runs on the CoroutineRunner; without one, multiplier changes
		// are never heard.
		if (SingletonBehaviour<CoroutineRunner>.Instance != null) {
			SingletonBehaviour<CoroutineRunner>.Instance.StartCoroutine(this.HookUpScoreMultiplierChangeListener());
		}
	}

	private void OnDestroy()
	{
		if (SingletonBehaviour<ScoringHandler>.Instance != null && SingletonBehaviour<ScoringHandler>.Instance.ScoreCalculator != null) {
			SingletonBehaviour<ScoringHandler>.Instance.ScoreCalculator.MultiplierChanged -= this.ScoreCalculator_MultiplierChanged;
		}
		MainGameplayController.OnPracticeModeEnabled -= this.OnModeChanged;
		OnboardingManager.OnOnboardingModeChanged -= this.OnModeChanged;
		AdLessonController.OnNoUserFeedbackChanged -= this.OnModeChanged;
		MiniGameMain.GameplayGameChanged -= this.ScoreCalculator_MultiplierChanged;
	}

	private void OnModeChanged(bool state) {
		this.UpdateColor();
	}

	private void ScoreCalculator_MultiplierChanged(object sender, EventArgs e)
	{
		this.UpdateColor();
	}

	private IEnumerator HookUpScoreMultiplierChangeListener() {
		// This polls once per frame until the ScoringHandler exists.
		while (SingletonBehaviour<ScoringHandler>.Instance == null) {
			yield return null;
		}
		SingletonBehaviour<ScoringHandler>.Instance.ScoreCalculator.MultiplierChanged += this.ScoreCalculator_MultiplierChanged;
		this.UpdateColor();
	}

	//Start fading to a given color
	public void BeginFade(Color newColor)
	{
		// Starting from the colour now shown lets a fade that interrupts another one continue
		// without a jump.
		this.fadeStartColor = this.CurrentColor;
		this.targetColor = newColor;

		this.currentFade = 0; /* Reset fade time to default value */
		// Update turns the component off when a fade ends, so it is turned back on here.
		this.enabled = true;
	}

	public void UpdateColor() {
		if (this.notifierUI == null) {
			this.notifierUI = FindObjectOfType<GameplayStatusNotifierUI>();
		}
		// A change during a popup is dropped, not queued; the next event picks up the latest
		// state.
		if (this.notifierUI != null && this.notifierUI.IsCurrentlyShowingPopup()) {
			return;  // Don't apply new color while popup is showing.
		}

		var color = this.GetCurrentColor();
		if (color != null) {
			// currentColor starts as an all-zero Color, so alpha 0 means nothing has been shown
			// yet.
			if (this.CurrentColor.a == 0f) {
				// Initial color should be set right away.
				this.CurrentColor = color.Value;
			} else {
				this.BeginFade(color.Value);
			}
		}
	}

	/// <summary>
	/// Modes are checked in priority order: minigame, no feedback, practice, sheet music,
	/// onboarding, then the multiplier. This returns null without a MainGameplayController or when
	/// the multiplier is outside 0..5, which leaves the colour as it is.
	/// </summary>
	public Color? GetCurrentColor() {
		if (SingletonBehaviour<MainGameplayController>.Instance == null)
			return null;

		if (MiniGameMain.GameplayGame) {
			return (Color)this.minigameModeColor;
		} else if (AdLessonController.Instance != null && AdLessonController.Instance.NoFeedbackToUser) {
			return this.noFeedbackToUserColor;
		} else if (SingletonBehaviour<MainGameplayController>.Instance.InPracticeMode) {
			return this.practiceModeColor;
		} else if (ProfileManager.CurrentInstrument == Instrument.SheetMusic) {
			return this.sheetMusicColor;
		} else if (OnboardingManager.InOnboardingMode) {
			return this.goodColor;
		} else {
			int multiplier = SingletonBehaviour<ScoringHandler>.Instance.ScoreCalculator.Multiplier;
			// Multiplier 0 is shown with the initial level's colour, okColor.
			if (multiplier == 0) {
				multiplier = ScoreCalculator.InitialMultiplier;
			}
			switch (multiplier) {
			case 1:
				return this.poorColor;
			case 2:
				return this.badColor;
			case 3:
				return this.okColor;
			case 4:
				return this.goodColor;
			case 5:
				return this.onFireColor;
			}
		}

		return null;
	}

	//Handle fading and reset screen color when done fading.
	void Update () {
		
		// With a fadeSpeed of 2, a fade takes half a second.
		this.currentFade += fadeSpeed * Time.deltaTime;
		var isFadingDone = (this.currentFade > 1);
		if (isFadingDone) 
		{
			this.currentFade = 1;
			enabled = false; 
		}

		this.CurrentColor = Color.Lerp(this.fadeStartColor, this.targetColor, this.currentFade);
    }
}
