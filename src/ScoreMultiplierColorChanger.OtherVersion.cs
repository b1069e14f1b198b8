/*
 * Drives a background colour from the current game mode and score multiplier, with palettes chosen
 * by the colour-blindness setting. SetBackgroundColors copies one palette into a static field
 * shared by all instances, and GetCurrentColor picks an entry from it by a fixed priority of
 * modes. Mode, minigame, ladder-level and multiplier events all call UpdateColor. UpdateColor
 * either sets CurrentColor at once or starts a fade that Update advances each frame and then stops
 * by disabling the component. Each change to CurrentColor is broadcast through
 * CurrentColorChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

public class ScoreMultiplierColorChanger : MonoBehaviour
{
	private struct BackgroundColorsMode
	{
		public Color[] PluckedStringInstrumentBackgroundColor;

		public Color SheetMusicBackgroundColor;

		public Color PracticeModeColor;

		public Color NoFeedbackToUserColor;

		public Color MinigameModeColor;
	}

	private static ScoreMultiplierColorChanger.BackgroundColorsMode backgroundColors;

	/// <summary>
	/// Off has five multiplier colours; the other modes have one each, which is why indexing into
	/// PluckedStringInstrumentBackgroundColor is clamped to its length.
	/// </summary>
	private static Dictionary<OptionsManager.ColorBlindnessModes, ScoreMultiplierColorChanger.BackgroundColorsMode> colorBlindness = new Dictionary<OptionsManager.ColorBlindnessModes, ScoreMultiplierColorChanger.BackgroundColorsMode>
	{
		{
			OptionsManager.ColorBlindnessModes.Off,
			new ScoreMultiplierColorChanger.BackgroundColorsMode
			{
				PluckedStringInstrumentBackgroundColor = new Color[]
				{
					new Color32(202, 73, 43, 255),
					new Color32(247, 170, 66, 255),
					new Color32(235, 227, 143, 255),
					new Color32(158, 194, 107, 255),
					new Color32(150, 214, 60, 255)
				},
				SheetMusicBackgroundColor = new Color32(143, 217, 203, 255),
				PracticeModeColor = new Color32(18, 97, 125, 255),
				NoFeedbackToUserColor = new Color32(128, 128, 128, 255),
				MinigameModeColor = new Color32(15, 94, 150, 255)
			}
		},
		{
			OptionsManager.ColorBlindnessModes.Protanopia,
			new ScoreMultiplierColorChanger.BackgroundColorsMode
			{
				PluckedStringInstrumentBackgroundColor = new Color[]
				{
					new Color32(122, 137, 190, 255)
				},
				SheetMusicBackgroundColor = new Color32(122, 137, 190, 255),
				PracticeModeColor = new Color32(205, 204, 204, 255),
				NoFeedbackToUserColor = new Color32(51, 53, 65, 255),
				MinigameModeColor = new Color32(132, 134, 146, 255)
			}
		},
		{
			OptionsManager.ColorBlindnessModes.Deuteranopia,
			new ScoreMultiplierColorChanger.BackgroundColorsMode
			{
				PluckedStringInstrumentBackgroundColor = new Color[]
				{
					new Color32(114, 132, 191, 255)
				},
				SheetMusicBackgroundColor = new Color32(114, 132, 191, 255),
				PracticeModeColor = new Color32(206, 203, 188, 255),
				NoFeedbackToUserColor = new Color32(50, 53, 65, 255),
				MinigameModeColor = new Color32(145, 142, 130, 255)
			}
		},
		{
			OptionsManager.ColorBlindnessModes.Tritanopia,
			new ScoreMultiplierColorChanger.BackgroundColorsMode
			{
				PluckedStringInstrumentBackgroundColor = new Color[]
				{
					new Color32(91, 144, 156, 255)
				},
				SheetMusicBackgroundColor = new Color32(91, 144, 156, 255),
				PracticeModeColor = new Color32(196, 180, 194, 255),
				NoFeedbackToUserColor = new Color32(38, 44, 47, 255),
				MinigameModeColor = new Color32(120, 126, 136, 255)
			}
		}
	};

	public float currentFade = 1f;

	private Color currentColor;

	private Color targetColor;

	private Color fadeStartColor;

	public const float fadeSpeed = 2f;

	private GameplayStatusNotifierUI notifierUI;

	public event Action<Color> CurrentColorChanged;

	public static void SetBackgroundColors()
	{
		ScoreMultiplierColorChanger.BackgroundColorsMode value;
		// Voice always uses the Off palette, as does any mode with no entry here.
		if (!ScoreMultiplierColorChanger.colorBlindness.TryGetValue(OptionsManager.ColorBlindnessMode, out value) || ProfileManager.CurrentInstrument == Instrument.Voice)
		{
			ScoreMultiplierColorChanger.colorBlindness.TryGetValue(OptionsManager.ColorBlindnessModes.Off, out value);
		}
		ScoreMultiplierColorChanger.backgroundColors = value;
	}

	public Color CurrentColor
	{
		get
		{
			return this.currentColor;
		}
		private set
		{
			if (this.currentColor != value)
			{
				this.currentColor = value;
				if (this.CurrentColorChanged != null)
				{
					this.CurrentColorChanged(value);
				}
			}
		}
	}

	private void Awake()
	{
		// Runs in Awake so the palette is filled before Start indexes into it.
		ScoreMultiplierColorChanger.SetBackgroundColors();
	}

	private void Start()
	{
		// Clamp(3, …) gives index 3 in the five-colour Off palette and 0 in the one-colour
		// palettes.
		this.targetColor = ScoreMultiplierColorChanger.backgroundColors.PluckedStringInstrumentBackgroundColor[Mathf.Clamp(3, 0, ScoreMultiplierColorChanger.backgroundColors.PluckedStringInstrumentBackgroundColor.Length - 1)];
		MainGameplayController.OnPracticeModeEnabled += new Action<bool>(this.OnModeChanged);
		OnBoardingHandlerV2.OnOnboardingModeChanged += new Action<bool>(this.OnModeChanged);
		GameUtils.OnNoUserFeedbackChanged += new Action<bool>(this.OnModeChanged);
		MiniGameMain.GameplayGameChanged += new EventHandler(this.ScoreCalculator_MultiplierChanged);
		// AddTo ties this UniRx subscription to this component's GameObject, so OnDestroy does not
		// dispose it.
		LadderDataHandler.LevelChanged.Subscribe(delegate(LadderDataHandler.EventParameters _)
		{
			this.UpdateColor();
		}).AddTo(this);
		// The coroutine runs on the CoroutineRunner instance rather than on this component. For
		// Voice no multiplier listener is attached.
		if (SingletonBehaviour<CoroutineRunner>.Instance != null && ProfileManager.CurrentInstrument != Instrument.Voice)
		{
			SingletonBehaviour<CoroutineRunner>.Instance.StartCoroutine(this.HookUpScoreMultiplierChangeListener());
		}
	}

	private void OnDestroy()
	{
		if (SingletonBehaviour<ScoringHandler>.Instance != null && SingletonBehaviour<ScoringHandler>.Instance.ScoreCalculator != null)
		{
			// A new delegate with the same target and method compares equal, so this removes the
			// handler added in the coroutine.
			SingletonBehaviour<ScoringHandler>.Instance.ScoreCalculator.MultiplierChanged -= new EventHandler(this.ScoreCalculator_MultiplierChanged);
		}
		MainGameplayController.OnPracticeModeEnabled -= new Action<bool>(this.OnModeChanged);
		OnBoardingHandlerV2.OnOnboardingModeChanged -= new Action<bool>(this.OnModeChanged);
		GameUtils.OnNoUserFeedbackChanged -= new Action<bool>(this.OnModeChanged);
		MiniGameMain.GameplayGameChanged -= new EventHandler(this.ScoreCalculator_MultiplierChanged);
	}

	private void OnModeChanged(bool e)
	{
		this.UpdateColor();
	}

	private void ScoreCalculator_MultiplierChanged(object sender, EventArgs e)
	{
		this.UpdateColor();
	}

	private IEnumerator HookUpScoreMultiplierChangeListener()
	{
		// Polls each frame until a ScoringHandler exists, then subscribes and applies the colour
		// once.
		yield return null;
		while (SingletonBehaviour<ScoringHandler>.Instance == null)
		{
			yield return null;
		}
		SingletonBehaviour<ScoringHandler>.Instance.ScoreCalculator.MultiplierChanged += new EventHandler(this.ScoreCalculator_MultiplierChanged);
		this.UpdateColor();
	}

	public void BeginFade(Color target)
	{
		// Unity's overloaded equality makes this true for a destroyed component, so calls arriving
		// after destruction do nothing.
		if (this == null)
		{
			return;
		}
		this.fadeStartColor = this.CurrentColor;
		this.targetColor = target;
		this.currentFade = 0f;
		// Re-enabling lets Update run the fade; Update disables the component again when it
		// completes.
		base.enabled = true;
	}

	public void UpdateColor()
	{
		// The lookup is cached once found; while none exists, each call searches again.
		if (this.notifierUI == null)
		{
			this.notifierUI = UnityEngine.Object.FindObjectOfType<GameplayStatusNotifierUI>();
		}
		if (this.notifierUI != null && this.notifierUI.IsCurrentlyShowingPopup())
		{
			return;
		}
		// A Color never set is all zeros, so the first update snaps to the colour instead of
		// fading from transparent black.
		if (this.CurrentColor.a == 0f)
		{
			this.CurrentColor = ScoreMultiplierColorChanger.GetCurrentColor();
		}
		else if (SingletonBehaviour<MiniGameMain>.Instance != null && MiniGameMain.MiniGameType != MiniGameType.Lick_Play)
		{
			this.CurrentColor = ScoreMultiplierColorChanger.GetCurrentColor();
		}
		else
		{
			this.BeginFade(ScoreMultiplierColorChanger.GetCurrentColor());
		}
	}

	public static Color GetCurrentColor()
	{
		// Earlier checks win: no-feedback, then minigame, practice, guitar, voice, onboarding, and
		// only then the multiplier.
		if (GameUtils.Instance != null && GameUtils.Instance.NoFeedbackToUser)
		{
			return ScoreMultiplierColorChanger.backgroundColors.NoFeedbackToUserColor;
		}
		if (SingletonBehaviour<MiniGameMain>.Instance != null)
		{
			return ScoreMultiplierColorChanger.backgroundColors.MinigameModeColor;
		}
		if (SingletonBehaviour<MainGameplayController>.Instance != null && SingletonBehaviour<MainGameplayController>.Instance.InPracticeMode)
		{
			return ScoreMultiplierColorChanger.backgroundColors.PracticeModeColor;
		}
		if (ProfileManager.CurrentInstrument == Instrument.Guitar)
		{
			return ScoreMultiplierColorChanger.backgroundColors.SheetMusicBackgroundColor;
		}
		if (ProfileManager.CurrentInstrument == Instrument.Voice)
		{
			// Unclamped index 3 holds because Voice always gets the five-colour Off palette from
			// SetBackgroundColors.
			return ScoreMultiplierColorChanger.backgroundColors.PluckedStringInstrumentBackgroundColor[3];
		}
		if (OnBoardingHandlerV2.InOnboardingMode)
		{
			return ScoreMultiplierColorChanger.backgroundColors.PluckedStringInstrumentBackgroundColor[Mathf.Clamp(3, 0, ScoreMultiplierColorChanger.backgroundColors.PluckedStringInstrumentBackgroundColor.Length - 1)];
		}
		// Multiplier 0 and any ladder level both map to 3. Multiplier n picks index n−1, so
		// Multiplier 4 gives index 3 in Off and index 0 in a one-colour palette.
		int num = SingletonBehaviour<ScoringHandler>.Instance.ScoreCalculator.Multiplier;
		if (num == 0)
		{
			num = 3;
		}
		if (LadderDataHandler.Enabled)
		{
			num = 3;
		}
		if (num >= 1 && num <= 5)
		{
			return ScoreMultiplierColorChanger.backgroundColors.PluckedStringInstrumentBackgroundColor[Mathf.Clamp(num - 1, 0, ScoreMultiplierColorChanger.backgroundColors.PluckedStringInstrumentBackgroundColor.Length - 1)];
		}
		return Color.grey;
	}

	private void Update()
	{
		// 2 per second, matching fadeSpeed, completes a fade in half a second. On the first frame
		// after Start, currentFade begins at 1, so it clamps at once and CurrentColor snaps to the
		// target set in Start.
		this.currentFade += 2f * Time.deltaTime;
		bool flag = this.currentFade > 1f;
		if (flag)
		{
			this.currentFade = 1f;
			base.enabled = false;
		}
		this.CurrentColor = Color.Lerp(this.fadeStartColor, this.targetColor, this.currentFade);
	}
}
