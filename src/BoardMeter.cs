/*
 * Tracks whether the player is hitting the intended string, and exposes the wrong string as a
 * meter reading. Awake switches on the board for the current instrument and finds its
 * StringObjects. SetCurrentEvent picks the first string with a non-negative fret and highlights it
 * green; if it runs before Awake, Awake does the highlighting instead. Evaluator results go to
 * OnEventEvaluated, which sets Value to zero on success and otherwise stores the wrong string
 * index, unless the meter is paused or PreventFlickering rejects the result.
 */
using UnityEngine;
using UniRx;
using Zenject;
using Drasaren.WelEvaluator;

public class BoardMeter : MonoBehaviour, IEvaluatorMeter
{
	const float CooldownTime = 0.2f;
	const float BootstrapTime = 1f;

	float awakeTime;
	float lastTimePlayedString;

	int? stringIndex;
	StringObjects Strings;

	public GameObject GuitarContainer;
	public GameObject UkeContainer;
	public GameObject BassContainer;

	#region IEvaluatorMeter implementation
	public bool Paused { get; set; }

	public float Value {
		get;
		private set;
	}

	public float TimeSinceLastInput {
		get { return Time.realtimeSinceStartup - lastTimePlayedString; }
	}
	#endregion

	#region init

	[Inject]
	public void Initialize(WelEvaluator evaluator)
	{
		Observable.Merge(evaluator.EventEvaluated, evaluator.AutopauseWrongEventEvaluated)
			.Subscribe(OnEventEvaluated)
			.AddTo(this);
	}

	void Awake()
	{
		awakeTime = Time.realtimeSinceStartup;
		GuitarContainer.SetActive(ProfileManager.CurrentInstrument == Instrument.Guitar);
		BassContainer.SetActive(ProfileManager.CurrentInstrument == Instrument.Bass);
		UkeContainer.SetActive(ProfileManager.CurrentInstrument == Instrument.Ukulele);
		// For any instrument other than these three, all containers are inactive and the ukulele
		// container is still used.
		var container = GuitarContainer.activeSelf ? GuitarContainer : (BassContainer.activeSelf ? BassContainer : UkeContainer);
		Strings = container.GetComponentInChildren<StringObjects>();
		if (stringIndex != null) {
			Strings.SetStringColor(stringIndex.Value, ColorPack.Green);
		}
	}

	public void SetCurrentEvent(ExerciseEvent currentEvent)
	{
		var frets = FretsAndActions.GetFrets(currentEvent);
		stringIndex = 0;
		// Negative frets mark strings that are not played; frets {-1, -1, 3} leave stringIndex at
		// 2.
		while(stringIndex < frets.Length && frets[stringIndex.Value] < 0)
		{
			stringIndex++;
		}
		if(Strings != null) {
			Strings.SetStringColor(stringIndex.Value, ColorPack.Green);
		}
	}
	#endregion

	void OnEventEvaluated(EventSuccessAndTiming eventST)
	{	
		if (Paused)
		{
			return;
		}

		if (eventST.Success)
		{
			Value = 0;
			lastTimePlayedString = Time.realtimeSinceStartup;
			return;
		}

		if (PreventFlickering(eventST))
		{
			return;
		}

		lastTimePlayedString = Time.realtimeSinceStartup;
		// PreventFlickering returned false, so WrongStringIndex is known to be non-null here.
		Value = eventST.WrongStringIndex.Value;
	}

	bool PreventFlickering(EventSuccessAndTiming eventST)
	{
		// Wrong-string results are dropped during the first second after Awake and within 0.2 s of
		// the last accepted input.
		if (Time.realtimeSinceStartup - awakeTime < BootstrapTime)
		{
			return true;
		}

		if (TimeSinceLastInput < CooldownTime)
		{
			return true;
		}

		if (eventST.WrongStringKind == EventSuccessAndTiming.WrongStringType.Fine ||
		    eventST.WrongStringIndex == null)
		{
			return true;
		}

		return false;
	}
}
