/*
 * Shows how many frets, or piano keys, the last wrong note was off by, as a needle slider and a
 * signed label. Evaluator results are paired with the latest MIDI-enabled flag and passed to
 * UpdatePitchSlider. That method zeroes Value on success; otherwise it stores the relative offset
 * and animates the slider while the object is active. OnEnable replays the stored Value for
 * results that arrived while hidden. Without MIDI, FlickeringDetected filters results first.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UniRx;
using Zenject;
using Drasaren.WelEvaluator;

public class FretMeter : MonoBehaviour, IEvaluatorMeter
{
	const float PlayNoteCooldownTime = 0.5f;
	const float CooldownTime = 2f;
	const float BootstrapTime = 1f;

	float awakeTime;
	float lastTimePlayedFret;
	int lastWrongFretIndex;

	public Text FretMeterLabel;
	public Text FretNeedleLabel;
	public Image FretCircleImage;
	public Slider PitchSlider;

	#region IEvaluatorMeter implementation
	public bool Paused { get; set; }

	public float Value { get; private set; }

	public float TimeSinceLastInput {

		get { return Time.realtimeSinceStartup - lastTimePlayedFret; }
	}
	#endregion

	#region init
	[Inject]
	public void Initialize(
		WelEvaluator welEvaluator,
		TabOptionsProvider tabOptionsProvider)
	{
		welEvaluator.EventEvaluated
			.Merge(welEvaluator.AutopauseWrongEventEvaluated)
			.WithLatestFrom(tabOptionsProvider.MidiEnabled, (ST,MIDI) => Tuple.Create(ST, MIDI))
			.Subscribe(tuple => {
				UpdatePitchSlider(tuple.Item1, tuple.Item2);
			})
			.AddTo(this);
	}

	public void SetCurrentEvent(ExerciseEvent currentEvent)
	{
		var frets = FretsAndActions.GetFrets(currentEvent);
		var index = 0;
		while(index < frets.Length && frets[index] < 0)
		{
			index++;
		}
		if (index >= frets.Length)
		{
			return;
		}
		var fret = frets[index];
		// The first non-negative fret is an open string here; if every fret is negative, the label
		// is left unchanged.
		if (fret == 0)
		{
			FretMeterLabel.text = "Make sure you are not pressing the fret";
		}
	}

	void Awake ()
	{
		awakeTime = Time.realtimeSinceStartup;
		PitchSlider = GetComponentInChildren<Slider>(true);
		if (ProfileManager.CurrentInstrument == Instrument.Piano)
		{
			// On piano, the word fret in the label text becomes key.
			FretMeterLabel.text = FretMeterLabel.text.Replace("fret", "key");
		}
	}

	void OnEnable()
	{
		AnimateSlider((int)Value);
	}
	#endregion

	void UpdatePitchSlider(EventSuccessAndTiming eventST, bool isMidiEnabled)
	{
		if (Paused)
		{
			return;
		}

		if (eventST.Success)
		{
			Value = 0;
			lastTimePlayedFret = Time.realtimeSinceStartup;
			// If the note is correct, keep needle at 0
			return;
		}

		// With MIDI enabled, every wrong note with an offset moves the needle. Flicker filtering applies only
		// without MIDI.
		if (eventST.WrongFretRelativeIndex == null || (!isMidiEnabled && FlickeringDetected(eventST)))
		{
			return;
		}

		lastTimePlayedFret = Time.realtimeSinceStartup;
		Value = eventST.WrongFretRelativeIndex.Value;
		if (gameObject.activeInHierarchy)
		{
			AnimateSlider((int)Value);
		}
	}

	bool FlickeringDetected(EventSuccessAndTiming eventST)
	{
		if (Time.realtimeSinceStartup - awakeTime < BootstrapTime)
		{
			return true;
		}

		var value = (int)eventST.WrongFretRelativeIndex;
		// Offsets larger than 3 frets within 2 s of the last accepted input count as flicker;
		// smaller offsets pass.
		if (Mathf.Abs(value) > 3 && TimeSinceLastInput < CooldownTime)
		{
			return true;
		}

		if (eventST.WrongFretKind == EventSuccessAndTiming.WrongFretType.Fine)
		{
			return true;
		}

		return false;
	}

	void AnimateSlider(int value)
	{
		// The format shows +2, -5, and +0 for zero. The slider clamps to ±3, so -5 moves the
		// needle to -3 and turns red; magnitude 2 turns orange, and 0 or 1 gold. Animation is
		// skipped when the clamped value matches the last one, which starts at 0.
		FretNeedleLabel.text = value.ToString("+0;-#");
		var constrainedValue = Mathf.Clamp(value, -3, 3);
		if (lastWrongFretIndex != constrainedValue)
		{
			PitchSlider.DOValue(constrainedValue, 0.3f).SetDelay(0.1f);
			var typeDifference = Mathf.Abs(constrainedValue) == 3 ? ColorPack.Red: (Mathf.Abs(constrainedValue) == 2 ? ColorPack.Orange : ColorPack.Extended.Gold);
			FretCircleImage.DOColor(typeDifference, 0.3f);
			lastWrongFretIndex = constrainedValue;
		}
	}
}
