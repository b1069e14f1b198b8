/*
 * Runs a sung note-chasing exercise: a ChaseData's steps are played through the synthesizers and
 * drawn as note elements in two layouts, and voice-evaluation callbacks move the player through
 * each step's notes. Show or ShowStandalone leads to ShowInstance, then InitializeGame, which
 * sizes the note range, builds the exercise runner and calls GoToStep(0). GoToStep dispatches on
 * the step type, either to playback coroutines, to a message chain or to StartWaitingForMidiNotes.
 * HandleEventEvaluated builds up the accepted duration until MidiNoteWasAccepted moves to the next
 * note, or ends the step through PlayOKAndGoToNextStep and NextStep, which ends in FinishGame.
 * currentStepIndex, waitForMidiIndex, Playing, waitingForNote, replayingSounds and
 * activeListenCoroutine are shared by all of these paths, and every synth playback pauses
 * evaluation, so each caller must resume it afterwards.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using DG.Tweening;
using Drasaren.WelEvaluator;
using MusicRepresentations;
using Privaren.Models;
using Zenject;

public class ChaseVoiceNoteMenuPage : VoiceMinigame<ChaseVoiceNoteMenuPage>,
	VoiceExerciseRunner.IClient,
	IInputsClient
{
	private const float AnimationTime = 0.2f;
	private const float IndicatorAnimationTime = 1f;
	private const float IndicatorAnimatedOffset = 100f;
	/// <summary>
	/// In harmony mode each note's end pitch starts this many seconds before its start pitch and
	/// its highlight is lengthened by the same amount; a 2 s note is highlighted for 3 s and takes
	/// 1 + 2 = 3 s of playback.
	/// </summary>
	private const float TargetPriorPlayTime = 1.0f;
	/// <summary>
	/// FinishGame compares the best completion against this to flag a guided-mission task as
	/// recently completed.
	/// </summary>
	private const float FullCompletion = 1f;

	[Header("Gameplay elements")]
	public ChaseVoiceNoteLayoutSetup TargetNotesLayoutSetup;
	public ChaseVoiceNoteLayoutSetup HarmonyNotesLayoutSetup;
	public RectTransform SuccessIndicatorsParent;
	public RectTransform VoiceIndicatorRectTransform;
	[SerializeField] private GameObject voiceIndicatorArea;
	[SerializeField] private ChaseExerciseDataDisplay exerciseDataDisplay;
	[SerializeField] private RectTransform goText;
	[SerializeField] private GameObject perfectText;
	[SerializeField] private ChaseNoteRange noteRange;
	[SerializeField] private ButtonListenSwitch buttonReplay;
	[SerializeField] private ConfettiParticlesEffect[] successParticles;
	[SerializeField] private RectTransform playArea;
	[SerializeField] private PauseMiniGameTrigger pauseTrigger;

	[Header("Prefabs")]
	public ChaseVoiceNoteIndicator SingleNoteSuccessIndicatorPrefab;
	public ChaseVoiceNoteIndicator MelodySuccessIndicatorPrefab;
	
	private ChaseData chaseData;
	/// <summary>
	/// Index into chaseData.Steps; GoToStep is the only place that changes it.
	/// </summary>
	private int currentStepIndex;
	/// <summary>
	/// Index of the note being sung in the current step; it is also the element index in
	/// TargetNotesLayoutSetup.
	/// </summary>
	private int waitForMidiIndex;
	private Rect visibleMidiArea;
	/// <summary>
	/// Length of the chased note; the note is accepted once the runner's accepted duration reaches
	/// it.
	/// </summary>
	private float eventTotalDuration;
	/// <summary>
	/// Last accepted duration reported by the runner; HandleEventEvaluated counts time as success
	/// only when a new report exceeds it.
	/// </summary>
	private float eventProgressDuration;
	/// <summary>
	/// Wall-clock seconds between evaluations, split by whether the accepted duration grew; they
	/// feed the per-note StepStatus.
	/// </summary>
	private float successRecognitionDuration;
	private float failedRecognitionDuration;
	private int chasedEventMidi;
	/// <summary>
	/// Null makes the next evaluation contribute a zero time delta, so time before a note starts is
	/// never counted.
	/// </summary>
	private float? lastEvaluationTime;
	private VoiceExerciseRunner exerciseRunner;
	private ObjectPool<ChaseVoiceNoteIndicator> singleNoteSuccessIndicatorPool;
	private ObjectPool<ChaseVoiceNoteIndicator> melodySuccessIndicatorPool;
	/// <summary>
	/// Completed steps; FinishGame turns these into an ExerciseState.Status.
	/// </summary>
	private readonly List<ExerciseState.VisitedStepStatus> stepStatsBuffer = new List<ExerciseState.VisitedStepStatus>();
	/// <summary>
	/// Per-note stats of the current step, moved into stepStatsBuffer when the step completes and
	/// cleared on Skip.
	/// </summary>
	private readonly List<ExerciseState.StepStatus> noteStatsBuffer = new List<ExerciseState.StepStatus>();

	private int sectionsCount;
	/// <summary>
	/// Advanced by UpdateSection each time a step's notes are set up outside a replay;
	/// PlayOKAndGoToNextStep reads it to show the upcoming section title.
	/// </summary>
	private int currentSection;
	private List<string> sectionTitles;
	private bool replayingSounds;
	/// <summary>
	/// Handle of the running playback coroutine, so Pause and the replay button can stop it.
	/// </summary>
	private Coroutine activeListenCoroutine;
	/// <summary>
	/// Set by PlayAndWaitForMidiNoteAction; while true, the current note's end pitch is held on the
	/// sustained synth as the player sings.
	/// </summary>
	private bool sectionContainsHarmony;

	private bool testExercise;

	/// <summary>
	/// Gates HandleEventEvaluated; NextStep clears it so late evaluations are ignored between
	/// steps.
	/// </summary>
	private bool waitingForNote;
	/// <summary>
	/// Used as the opposite seeds of the range scan: the minimum starts at the maximum note and the
	/// maximum at zero.
	/// </summary>
	private int maxMidiNote;
	private int minMidiNote;
	
	[Inject]
	public void Initialize(WelEvaluator WelEvaluator)
	{
		// The injected evaluator goes into the base field used by CreateExerciseRunner.
		wel = WelEvaluator;
	}
	
	/// <summary>
	/// Gates HandleVoiceEvaluationUpdate and decides whether several paths resume evaluation.
	/// </summary>
	public bool Playing { get; set; }

	protected override void Awake()
	{
		Playing = false;
		// We initialize min and max MIDI notes here and
		// give them proper values each time a new chase is created
		maxMidiNote = MidiUtilities.MaximumMidiNoteNumber;
		minMidiNote = 0;

		base.Awake();

		// Re-lays the note area on every resolution change; AddTo ties the subscription's lifetime
		// to this component.
		SceneContext.ResolutionChanged
			.WhileEnabled(this)
			.Subscribe(unit => HandleScreenResolutionChange())
			.AddTo(this);
	}

	/// <summary>
	/// Pause stops sustained notes, so resuming restarts the current note's harmony tone;
	/// ResumeEvaluating must follow PlayMidiNote because PlayMidiNote pauses evaluation.
	/// </summary>
	public void Play()
	{
		Playing = true;

		if (sectionContainsHarmony)
		{
			var currentStepData = chaseData.Steps[currentStepIndex];
			PlayMidiNote(currentStepData.MidiInfo[waitForMidiIndex], true, true);
		}

		exerciseRunner.ResumeEvaluating();

		ResumeTimer();
	}
	
	/// <summary>
	/// If playback was interrupted, ShowAllCurrentNotes resets to waiting for the first note and
	/// sets Playing, and the lines below then turn Playing and evaluation off again, so the step
	/// resumes from its first note.
	/// </summary>
	public void Pause()
	{
		if (activeListenCoroutine != null)
		{
			StopCoroutine(activeListenCoroutine);
			ShowAllCurrentNotes();
		}
		
		StopSustainedMidiNotes();
		activeListenCoroutine = null;
		Playing = false;
		eventProgressDuration = 0f;

		exerciseRunner.PauseEvaluating();
		
		PauseTimer();
	}
	
	/// <summary>
	/// Rebuilds the whole exercise from the first step; InitializeGame sets Playing to true, and it
	/// is set back to false afterwards so the game waits for Play.
	/// </summary>
	public void Restart()
	{
		DisposeChasedNotes();
		StopAllCoroutines();
		activeListenCoroutine = null;
		stepStatsBuffer.Clear();
		noteStatsBuffer.Clear();
		InitializeGame();
		Playing = false;
		ResumeTimer();
	}
	
	public void Back()
	{
		Close();
	}
	
	/// <summary>
	/// Ignored while the page is already visible; the step data comes from state.GameData.
	/// </summary>
	public static void Show(ExerciseState state)
	{
		if (Visible.Value)
		{
			return;
		}

		CreateInstance(null).ShowInstance(state);
	}
	
	/// <summary>
	/// Takes the data directly instead of from an exercise state; with testExercise set, FinishGame
	/// only closes the page and records nothing.
	/// </summary>
	public static void ShowStandalone(ChaseData chaseData, bool testExercise = false)
	{
		if (Visible.Value)
		{
			return;
		}
		
		CreateInstance(null);
		Instance.ShowInstance(null, chaseData, testExercise);
	}
	
	/// <summary>
	/// Initialize(state) runs before the data is read, and IgnoreOctave stays on until Hide turns
	/// it off, so octave errors are tolerated for the whole session.
	/// </summary>
	private void ShowInstance(ExerciseState state, ChaseData chaseData = null, bool testExercise = false)
	{
		Initialize(state);
		if (chaseData != null)
		{
			this.chaseData = chaseData;
		}
		else
		{
			this.chaseData = state.GameData as ChaseData;
		}
		
		this.testExercise = testExercise;
		
		// We start with step index zero so that we can start playing the two first notes
		currentStepIndex = 0;
		Open();
		
		AllowInstantGameFinishInDevMode();

		// dynamic values for the voice evaluator
		VoiceEvaluator.IgnoreOctave = true;

		singleNoteSuccessIndicatorPool = new ObjectPool<ChaseVoiceNoteIndicator>(
			GetSingleNoteSuccessIndicator, 2);
		melodySuccessIndicatorPool = new ObjectPool<ChaseVoiceNoteIndicator>(
			GetMelodySuccessIndicator, 1);

		InitializeGame();
	}

	/// <summary>
	/// Resets the per-run state; CalculateStepsAndRange must run before GoToStep(0) because the
	/// layouts, synth and section titles it prepares are used by the first step.
	/// </summary>
	private void InitializeGame()
	{
		Playing = true;
		waitingForNote = false;
		goText.gameObject.SetActive(false);
		perfectText.gameObject.SetActive(false);

		waitForMidiIndex = 0;
		currentStepIndex = 0;
		// The piano-roll range becomes each layout's VisibleRect and the frame that maps the sung
		// pitch to the voice indicator's height.
		visibleMidiArea = chaseData.RecomputePianoRollRange(0, 0);
		CalculateStepsAndRange();
		CreateExerciseRunner();
		ResetTransposingData();
		GoToStep(0);
	}

	/// <summary>
	/// Scans every step with notes and takes the min and max over both start and end pitches; start
	/// pitches 60 to 67 with end pitches 55 to 64 give a range of 55 to 67 for the synth, the range
	/// labels and both layouts. Each such step counts as one section, with titles kept in step
	/// order.
	/// </summary>
	private void CalculateStepsAndRange()
	{
		int minAbsoluteMidi = maxMidiNote;
		int maxAbsoluteMidi = minMidiNote;
		int minHarmonyMidi = maxMidiNote;
		int maxHarmonyMidi = minMidiNote;

		sectionsCount = 0;
		sectionTitles = new List<string>();
		
		// calculate the max midi range needed to ensure smooth scrolling
		for (int i = 0; i < chaseData.Steps.Count; i++)
		{
			if (chaseData.Steps[i].MidiInfo != null)
			{
				sectionsCount++;
				sectionTitles.Add(chaseData.Steps[i].SectionTitle);

				List<MidiNote> midiInfo = chaseData.Steps[i].MidiInfo;
				for (int p = 0; p < midiInfo.Count; p++)
				{
					minAbsoluteMidi = Mathf.Min(minAbsoluteMidi, midiInfo[p].GetStartNoteValue());
					maxAbsoluteMidi = Mathf.Max(maxAbsoluteMidi, midiInfo[p].GetStartNoteValue());
					minHarmonyMidi = Mathf.Min(minHarmonyMidi, midiInfo[p].GetEndNoteValue());
					maxHarmonyMidi = Mathf.Max(maxHarmonyMidi, midiInfo[p].GetEndNoteValue());
				}
			}
		}

		currentSection = 0;

		var minMidi = Mathf.Min(minAbsoluteMidi, minHarmonyMidi);
		var maxMidi = Mathf.Max(maxAbsoluteMidi, maxHarmonyMidi);

		InitializeSynth(new int[] { minMidi, maxMidi });

		exerciseDataDisplay.SetSectionCounter(currentSection + 1, sectionsCount);
		exerciseDataDisplay.SetSectionTitle(sectionTitles[currentSection]);

		noteRange.Initialize(GetComponent<RectTransform>().rect.height);
		noteRange.SetRange(minMidi, maxMidi);
		noteRange.UpdateNoteRangeLabels();

		TargetNotesLayoutSetup.LowestNote = minMidi;
		TargetNotesLayoutSetup.HighestNote = maxMidi;
		TargetNotesLayoutSetup.SuggestedNoteAreaHeight = noteRange.NoteAreaHeight;
		
		HarmonyNotesLayoutSetup.LowestNote = minMidi;
		HarmonyNotesLayoutSetup.HighestNote = maxMidi;
		HarmonyNotesLayoutSetup.SuggestedNoteAreaHeight = noteRange.NoteAreaHeight;

		// Runs last because it needs the note area positions that SetRange has just set.
		UpdatePlayAreaMargins(noteRange);
	}

	public static void Hide()
	{
		if (Instance == null)
		{
			return;
		}

		// Undoes the octave-insensitive setting that ShowInstance enabled.
		VoiceEvaluator.IgnoreOctave = false;
		Instance.Close();
	}

	protected override void OnDestroy()
	{
		// Coroutines are stopped before the synths and runner are torn down, so none of them can
		// play or evaluate afterwards.
		StopAllCoroutines();
		base.OnDestroy();
		StopSustainedMidiNotes();
		DisposeExerciseRunner();
		DisposeSynth();
	}
	
	private void CreateExerciseRunner()
	{
		try
		{
			// Replaces any earlier runner; an ArgumentException from building it is only logged.
			Disposable.SafeAssign(ref exerciseRunner, () =>
				new VoiceExerciseRunner(wel, this));
		}
		catch (ArgumentException ex)
		{
			Debug.LogWarning(ex);
		}
	}
	
	private void DisposeExerciseRunner()
	{
		Disposable.SafeDispose(ref exerciseRunner);
	}
	
	/// <summary>
	/// Toggles replay. While a replay runs, it stops the replay, marks the current note again,
	/// restarts the harmony sustain and resumes evaluation; otherwise it pauses evaluation and
	/// replays the whole step with replayingSounds set, so PlayMidiNoteAction highlights the notes
	/// and does not advance the step.
	/// </summary>
	public void ReplayButtonPressed()
	{
		if(replayingSounds && activeListenCoroutine != null)
		{
			replayingSounds = false;
			buttonReplay.SetToListen();
			StopCoroutine(activeListenCoroutine);
			activeListenCoroutine = null;

			if(sectionContainsHarmony)
			{
				StopSustainedMidiNotes();
			}

			var chaseVoiceNoteChasedElement = TargetNotesLayoutSetup.GetElementAtIndex(waitForMidiIndex)
				.GetComponent<ChaseVoiceNoteChasedElement>();
			chaseVoiceNoteChasedElement.SetCurrent(true);

			if(sectionContainsHarmony)
			{
				var currentStepData = chaseData.Steps[currentStepIndex];
				PlayMidiNote(currentStepData.MidiInfo[waitForMidiIndex], true, true);
				exerciseRunner.ResumeEvaluating();
			}

			if(Playing)
			{
				exerciseRunner.ResumeEvaluating();
			}
		}
		else
		{
			if(sectionContainsHarmony)
			{
				StopSustainedMidiNotes();
			}

			replayingSounds = true;
			buttonReplay.SetToListening();
			exerciseRunner.PauseEvaluating();

			var state = chaseData.Steps[currentStepIndex];
			activeListenCoroutine = StartCoroutine(PlayMidiNoteAction(state.MidiInfo, sectionContainsHarmony));
		}
	}

	/// <summary>
	/// Records the step as a VisitedStepStatus with no note stats and a false flag, discarding any
	/// partial note stats, then advances.
	/// </summary>
	public void Skip()
	{
		noteStatsBuffer.Clear();
		var stepStatus = new ExerciseState.VisitedStepStatus(null, false);
		stepStatsBuffer.Add(stepStatus);

		NextStep();
	}

	/// <summary>
	/// Recomputes the heights and rebuilds only the target layout for the current step without
	/// disposing its elements, then reapplies the hidden flags.
	/// </summary>
	private void HandleScreenResolutionChange()
	{
		visibleMidiArea = chaseData.RecomputePianoRollRange(0, 0);
		noteRange.Initialize(GetComponent<RectTransform>().rect.height);
		noteRange.UpdateNoteRangeLabels();
		TargetNotesLayoutSetup.SuggestedNoteAreaHeight = noteRange.NoteAreaHeight;
		HarmonyNotesLayoutSetup.SuggestedNoteAreaHeight = noteRange.NoteAreaHeight;
		UpdatePlayAreaMargins(noteRange);

		if (chaseData != null && chaseData.Steps != null && chaseData.Steps.Count > currentStepIndex
			&& chaseData.Steps[currentStepIndex].MidiInfo != null)
		{
			List<MidiNote> stepNotes = chaseData.Steps[currentStepIndex].MidiInfo;
			List<Rect> noteRectData = CreateVisibleNoteRectList(stepNotes);
			SetupLayoutAgents(noteRectData, false);
			HideRequiredNotes(stepNotes);
		}
	}

	/// <summary>
	/// Centres the note area vertically: a 1000-high page with a 600 note span gives 200 on each
	/// side, with a positive bottom offset and a negative top offset.
	/// </summary>
	private void UpdatePlayAreaMargins(ChaseNoteRange noteRange)
	{
		float noteAreaHeight = noteRange.HighestNotePosition - noteRange.LowestNotePosition;
		float playAreaMarginsHeight = GetComponent<RectTransform>().rect.height - noteAreaHeight;
		float verticalMargins = playAreaMarginsHeight / 2f;
		playArea.offsetMin = new Vector2(playArea.offsetMin.x, verticalMargins);
		playArea.offsetMax = new Vector2(playArea.offsetMax.x, -1f * verticalMargins);
	}

	private void ResetTransposingData()
	{
		// reset any harmony or instrument transposing
		VoiceEvaluator.PitchCurveTranspositionSemitones = 0;
		VoiceEvaluator.ExerciseTranspositionSemitones = 0;
	}

	/// <summary>
	/// UpdateSection runs first so the section counter reflects this step before the notes are laid
	/// out.
	/// </summary>
	private void SetupVisibleMidiNotes(List<MidiNote> midiNodes)
	{
		UpdateSection(midiNodes);
		List<Rect> chasedNoteRectList = CreateVisibleNoteRectList(midiNodes);
		SetupLayoutAgents(chasedNoteRectList);
		HideRequiredNotes(midiNodes);
	}

	private void SetupHarmonyMidiNotes(List<MidiNote> midiNodes, bool clearCurrentElements = true)
	{
		UpdateSection(midiNodes);
		List<Rect> absoluteRectList = new List<Rect>();
		List<Rect> harmonyRectList = new List<Rect>();

		CreateHarmonyNoteRectLists(midiNodes, absoluteRectList, harmonyRectList);
		SetupLayoutAgents(absoluteRectList, harmonyRectList, clearCurrentElements);
	}

	/// <summary>
	/// Shows the title and counter for currentSection and then advances it; a replay leaves it
	/// untouched, so replaying does not skip a section.
	/// </summary>
	private void UpdateSection(List<MidiNote> midiNodes)
	{
		if(!replayingSounds)
		{
			string sectionTitle = currentSection < sectionTitles.Count ? sectionTitles[currentSection] : string.Empty;
			exerciseDataDisplay.SetSectionTitle(sectionTitle);
			exerciseDataDisplay.SetSectionCounter(currentSection + 1, sectionsCount);

			currentSection++;
		}
	}

	/// <summary>
	/// Lays the notes out on a time axis: x is the running sum of durations, y the pitch and the
	/// height one semitone, so durations 0.5 and 1 give x values 0 and 0.5 in both lists.
	/// </summary>
	private void CreateHarmonyNoteRectLists(List<MidiNote> midiNodes, List<Rect> absoluteRectList, List<Rect> harmonyRectList)
	{
		float xpos = 0;
		for (int i = 0; i < midiNodes.Count; i++)
		{
			MidiNote note = midiNodes[i];
			int absoluteMidi = note.GetStartNoteValue();
			int harmonyMidi = note.GetEndNoteValue();
			Rect absoluteRect = new Rect(xpos, absoluteMidi, note.Duration, 1);
			Rect harmonyRect = new Rect(xpos, harmonyMidi, note.Duration, 1);
			absoluteRectList.Add(absoluteRect);
			harmonyRectList.Add(harmonyRect);
			xpos += note.Duration;
		}
	}

	/// <summary>
	/// Same time layout as the harmony lists, but for start pitches only.
	/// </summary>
	private List<Rect> CreateVisibleNoteRectList(List<MidiNote> midiNodes)
	{
		List<Rect> noteRectList = new List<Rect>();

		float xpos = 0;
		for (int i = 0; i < midiNodes.Count; i++)
		{
			MidiNote note = midiNodes[i];
			int absoluteMidi = note.GetStartNoteValue();
			Rect absoluteRect = new Rect(xpos, absoluteMidi, note.Duration, 1);
			noteRectList.Add(absoluteRect);

			xpos += note.Duration;
		}
		return noteRectList;
	}

	private void SetupLayoutAgents(
		List<Rect> absoluteRectList,
		List<Rect> harmonyRectList,
		bool clearCurrentElements = true)
	{
		if(clearCurrentElements)
		{
			DisposeChasedNotes();
		}

		SetupLayoutAgent(TargetNotesLayoutSetup, absoluteRectList, true);
		SetupLayoutAgent(HarmonyNotesLayoutSetup, harmonyRectList, true);
	}

	private void SetupLayoutAgents(
		List<Rect> absoluteRectList,
		bool clearCurrentElements = true)
	{
		if(clearCurrentElements)
		{
			DisposeChasedNotes();
		}

		SetupLayoutAgent(TargetNotesLayoutSetup, absoluteRectList, true);
	}

	/// <summary>
	/// VisibleRect is set before the rect data so the elements are placed within the visible range;
	/// the element at waitForMidiIndex must exist when SetCurrentNoteAsActive runs.
	/// </summary>
	private void SetupLayoutAgent(
		ChaseVoiceNoteLayoutSetup noteLayoutSetup,
		List<Rect> rectList,
		bool clearCurrentElements)
	{
		noteLayoutSetup.VisibleRect = visibleMidiArea;
		noteLayoutSetup.SetRectData(rectList.AsReadOnly(), clearCurrentElements);

		SetCurrentNoteAsActive();
	}

	private void DisposeChasedNotes()
	{
		TargetNotesLayoutSetup.DisposeAllElements(delegate (ChaseVoiceNoteElement element)
		{
			element.Reset();
		});
		
		HarmonyNotesLayoutSetup.DisposeAllElements(delegate (ChaseVoiceNoteElement element)
		{
			element.Reset();
		});
	}

	/// <summary>
	/// Element i stands for note i, so each note needs a laid-out element at its index.
	/// </summary>
	private void HideRequiredNotes(List<MidiNote> midiNodes)
	{
		for (int i = 0; i < midiNodes.Count; i++)
		{
			TargetNotesLayoutSetup.GetElementAtIndex(i).gameObject.SetActive(!midiNodes[i].IsHidden);
		}
	}

	/// <summary>
	/// A sustained note is held on the sustained synth until StopSustainedMidiNotes; any other
	/// note, including a sustained request with no sustained synth, plays for overriddenDuration or
	/// else the note's duration. isEndPitch chooses the end (harmony) pitch over the start pitch.
	/// </summary>
	private void PlayMidiNote(MidiNote note, bool isSustainedNote = false, bool isEndPitch = false, float? overriddenDuration = null)
	{
		if(synth == null)
		{
			Debug.LogError("Could not play midi note. Synthethizer is not initialized.");
			return;
		}

		// Ensure that exercise runner does not start to evaluate the notes that are being played
		exerciseRunner.PauseEvaluating();

		var pitch = isEndPitch ? note.GetEndNoteValue() : note.GetStartNoteValue();

		if(isSustainedNote && sustainedSynth != null)
		{
			sustainedSynth.NoteOn(pitch, 1f);
		}
		else
		{
			var durationTimeSpan = TimeSpan.FromSeconds(overriddenDuration ?? note.Duration);
			synth.PlayMidiNote(pitch, TimeSpan.Zero, durationTimeSpan, 1f);
		}
	}

	private void PlaySustainedMidiNote(List<MidiNote> midiNotes, bool isEndPitch = false)
	{
		for (int i = 0; i < midiNotes.Count; i++)
		{
			var note = midiNotes[i];
			PlayMidiNote(note, true, isEndPitch);
		}
	}

	private void StopSustainedMidiNotes()
	{
		if(sustainedSynth == null)
		{
			return;
		}

		sustainedSynth.AllNotesOff();
	}

	/// <summary>
	/// Highlights every note of the step on both layouts, marks the current note and restarts
	/// waiting from the first note, leaving Playing set.
	/// </summary>
	private void ShowAllCurrentNotes()
	{
		var noteInfo = TargetNotesLayoutSetup.GetElementAtIndex(waitForMidiIndex);
		var stepData = chaseData.Steps[currentStepIndex];
		for (int i = 0; i < stepData.MidiInfo.Count; i++)
		{
			MidiNote note = stepData.MidiInfo[i];
			noteInfo = TargetNotesLayoutSetup.GetElementAtIndex(i);
			if(noteInfo == null)
			{
				continue;
			}
			noteInfo.Highlight(note.Duration);
			
			noteInfo = HarmonyNotesLayoutSetup.GetElementAtIndex(i);
			if(noteInfo != null)
			{
				noteInfo.Highlight(note.Duration);
			}
		}
		
		Playing = true;
		noteInfo = TargetNotesLayoutSetup.GetElementAtIndex(waitForMidiIndex);
		if(noteInfo == null)
		{
			return;
		}
		
		noteInfo.SetCurrent(true);
		StartWaitingForMidiNotes(stepData.MidiInfo, false);
		buttonReplay.SetToListen();
	}
	
	/// <summary>
	/// Serves PlayMidi steps, which advance with NextStep when done, and replays, which only resume
	/// evaluation. In harmony mode each note's end pitch sounds for duration + 1 s, and one second
	/// later its start pitch sounds for its own duration; notes are highlighted only during a
	/// replay.
	/// </summary>
	private IEnumerator PlayMidiNoteAction(List<MidiNote> midiNotes, bool isHarmonyMode = false)
	{
		var curNoteInfo = TargetNotesLayoutSetup.GetElementAtIndex(waitForMidiIndex);
		if(curNoteInfo == null)
		{
			yield break;
		}
		
		curNoteInfo.SetCurrent(false);
		for (int i = 0; i < midiNotes.Count; i++)
		{
			MidiNote note = midiNotes[i];
			float duration = isHarmonyMode ? note.Duration + TargetPriorPlayTime : note.Duration;
			
			if(replayingSounds)
			{
				curNoteInfo = TargetNotesLayoutSetup.GetElementAtIndex(i);
				if(curNoteInfo == null)
				{
					continue;
				}
				curNoteInfo.Highlight(duration);
				
				curNoteInfo = HarmonyNotesLayoutSetup.GetElementAtIndex(i);
				if(curNoteInfo != null)
				{
					curNoteInfo.Highlight(duration);
				}
			}
			
			if(isHarmonyMode)
			{
				PlayMidiNote(note, false, true, duration);
				yield return new WaitForSeconds(TargetPriorPlayTime);
			}
			
			PlayMidiNote(note);
			yield return new WaitForSeconds(note.Duration);
		}
		
		curNoteInfo = TargetNotesLayoutSetup.GetElementAtIndex(waitForMidiIndex);
		if(curNoteInfo == null)
		{
			yield break;
		}
		
		curNoteInfo.SetCurrent(true);
		buttonReplay.SetToListen();

		if(!replayingSounds)
		{
			NextStep();
		}
		else
		{
			replayingSounds = false;
			if(Playing)
			{
				exerciseRunner.ResumeEvaluating();
			}
		}

		// After a harmony replay, the current note's harmony tone is held again and evaluation
		// restarts, since PlayMidiNote has just paused it.
		if(isHarmonyMode)
		{
			// Only play the harmony voice, target section is played for the user to sing
			var harmonyNote = midiNotes[waitForMidiIndex];
			PlayMidiNote(harmonyNote, true, true);
			exerciseRunner.ResumeEvaluating();
		}
	}
	
	/// <summary>
	/// It is called each time a new target note is visible in the screen 
	/// </summary>
	/// <param name="midiNotes"></param>
	/// <param name="isHarmonyMode"></param>
	private void StartWaitingForMidiNotes(List<MidiNote> midiNotes, bool isHarmonyMode = false)
	{
		if(midiNotes.Count <= 0)
		{
			NextStep();
			return;
		}

		lastEvaluationTime = null;
		activeListenCoroutine = null;
		
		// start waiting for the correct midi notes
		waitForMidiIndex = 0;
		if(Playing)
		{
			exerciseRunner.ResumeEvaluating();
		}
		
		MidiNote note = midiNotes[waitForMidiIndex];
		var startPitch = note.GetStartNoteValue();
		float duration = note.Duration;
		
		StartWaitingForMidiNote(startPitch, duration);
		
		noteRange.SetCurrentActiveNote(startPitch);

		voiceIndicatorArea.SetActive(true);
	}

	/// <summary>
	/// Resets the per-note counters before telling the runner which pitch to detect and for how
	/// long.
	/// </summary>
	private void StartWaitingForMidiNote(int midiNote, float duration)
	{
		waitingForNote = true;
		eventTotalDuration = duration;
		eventProgressDuration = 0f;
		successRecognitionDuration = 0f;
		failedRecognitionDuration = 0f;
		chasedEventMidi = midiNote;

		exerciseRunner.SetupMidiNodeToDetect(midiNote, duration);
	}

	private void StartWaitingForMidiNote(MidiNote midiNote)
	{
		int midi = midiNote.GetStartNoteValue();
		float duration = midiNote.Duration;
		StartWaitingForMidiNote(midi, duration);
	}

	/// <summary>
	/// Stores this note's success and failure time. If notes remain, it moves to the next one and
	/// restarts the harmony tone; after the last note, it closes the step's stats and plays the
	/// success sequence. For a three-note step, notes 0 and 1 spawn single-note indicators and note
	/// 2 spawns the melody indicator.
	/// </summary>
	private void MidiNoteWasAccepted()
	{
		var layoutSetup = TargetNotesLayoutSetup;
		var currentElement = layoutSetup.GetElementAtIndex(waitForMidiIndex);
		if(currentElement == null)
		{
			return;
		}
		
		// The rect is captured before waitForMidiIndex changes, so the indicator rises from the
		// note that was just accepted.
		RectTransform elementRectTransform = currentElement.RectTransform;

		var stepStatus = new ExerciseState.StepStatus(successRecognitionDuration, failedRecognitionDuration);
		noteStatsBuffer.Add(stepStatus);

		int nextMidiIndex = waitForMidiIndex + 1;
		var stepData = chaseData.Steps[currentStepIndex];
		ObjectPool<ChaseVoiceNoteIndicator> indicatorPool;

		if (nextMidiIndex < stepData.MidiInfo.Count)
		{
			indicatorPool = singleNoteSuccessIndicatorPool;

			// continue waiting for other notes
			waitForMidiIndex = nextMidiIndex;
			StartWaitingForMidiNote(stepData.MidiInfo[nextMidiIndex]);
			
			SetCurrentNoteAsActive();
			
			if(sectionContainsHarmony)
			{
				StopSustainedMidiNotes();
				var currentStepData = chaseData.Steps[currentStepIndex];
				PlayMidiNote(currentStepData.MidiInfo[waitForMidiIndex], true, true);
				exerciseRunner.ResumeEvaluating();
			}
		}
		else
		{
			if(sectionContainsHarmony)
			{
				StopSustainedMidiNotes();
			}
			
			voiceIndicatorArea.SetActive(false);
			indicatorPool = melodySuccessIndicatorPool;

			// play "ok!"
			// if there are more steps, go to them
			var stepStats = new ExerciseState.VisitedStepStatus(noteStatsBuffer.ToArray(), true);
			stepStatsBuffer.Add(stepStats);
			noteStatsBuffer.Clear();
			
			waitForMidiIndex = 0;
			lastEvaluationTime = null;
			// Evaluation stays paused during the success sequence; the next step's waiting resumes
			// it.
			exerciseRunner.PauseEvaluating();

			StartCoroutine(PlayOKAndGoToNextStep());
		}

		var indicator = SpawnFromPool(indicatorPool);
		indicator.AnimateFromRectTransform(
			elementRectTransform,
			IndicatorAnimatedOffset,
			IndicatorAnimationTime,
			() => ReturnIndicatorToPool(indicator, indicatorPool));
	}

	private void SetCurrentNoteAsActive()
	{
		var note = TargetNotesLayoutSetup.GetElementAtIndex(waitForMidiIndex);
		note.SetCurrent(true);

		var stepData = chaseData.Steps[currentStepIndex];
		MidiNote midiNote = stepData.MidiInfo[waitForMidiIndex];
		var startPitch = midiNote.GetStartNoteValue();
		noteRange.SetCurrentActiveNote(startPitch);
	}

	/// <summary>
	/// An empty list advances at once; otherwise evaluation pauses while the messages are shown.
	/// </summary>
	private void DisplayMessages(List<Message> messages)
	{
		if(messages.Count <= 0)
		{
			NextStep();
			return;
		}
		
		exerciseRunner.PauseEvaluating();
		DisplayMessageAtIndex(messages, 0);
	}

	/// <summary>
	/// Each message's close callback shows the next one, and closing the last calls NextStep.
	/// </summary>
	private void DisplayMessageAtIndex(List<Message> messages, int index)
	{
		if(index < messages.Count)
		{
			VoiceMinigameMessageMenuPage.ShowMessage(messages[index].Text,
				() => DisplayMessageAtIndex(messages, index + 1));
		}
		else
		{
			NextStep();
		}
	}

	/// <summary>
	/// Keeps the better of the stored and the new completion and stars; a stored 0.8 with a new 0.6
	/// keeps 0.8. The section count and last title are read before base.FinishGame and Hide run.
	/// </summary>
	protected override void FinishGame()
	{
		if (testExercise)
		{
			Close();
			return;
		}
		
		StopAllCoroutines();

		if (PauseMenuPage.Visible.Value)
		{
			PauseMenuPage.Hide();
		}

		var state = new ExerciseState.Status(stepStatsBuffer.ToArray());
		stepStatsBuffer.Clear();

		var finalCompletion = Mathf.Max(task.Completion, state.Completion);
		var finalStars = Mathf.Max(task.Stars, state.Stars);
		task.SetSucceedAndCompletedIfNeeded(finalCompletion, finalStars);

		if (GuidedMissionMenuPage.Visible.Value && finalCompletion >= FullCompletion)
		{
			GuidedMissionMenuPage.Instance.TaskRecentlyCompleted = true;
		}

		int numberOfSections = sectionTitles.Count;

		base.FinishGame();

		ChaseVoiceNoteSuccessMenuPage.Show(task, numberOfSections, sectionTitles[numberOfSections - 1]);
		Hide();
	}
	
	private ChaseVoiceNoteIndicator GetSingleNoteSuccessIndicator()
	{
		return GetIndicatorFromPrefab(SingleNoteSuccessIndicatorPrefab);
	}
	
	private ChaseVoiceNoteIndicator GetMelodySuccessIndicator()
	{
		return GetIndicatorFromPrefab(MelodySuccessIndicatorPrefab);
	}
	
	/// <summary>
	/// Pool factory: instances are created under SuccessIndicatorsParent and start inactive until
	/// SpawnFromPool activates them.
	/// </summary>
	private ChaseVoiceNoteIndicator GetIndicatorFromPrefab(ChaseVoiceNoteIndicator prefab)
	{
		var successIndicator =
			SuccessIndicatorsParent.InstantiateAndPrepare<ChaseVoiceNoteIndicator>(prefab);
		successIndicator.gameObject.SetActive(false);
		return successIndicator;
	}
	
	private ChaseVoiceNoteIndicator SpawnFromPool(ObjectPool<ChaseVoiceNoteIndicator> sourcePool)
	{
		var indicator = sourcePool.Get();
		indicator.gameObject.SetActive(true);
		return indicator;
	}
	
	/// <summary>
	/// Runs when the indicator animation completes, so each indicator is reused only after its
	/// animation ends.
	/// </summary>
	private void ReturnIndicatorToPool(
		ChaseVoiceNoteIndicator indicator, 
		ObjectPool<ChaseVoiceNoteIndicator> sourcePool)
	{
		indicator.gameObject.SetActive(false);
		sourcePool.Return(indicator);
	}

	/// <summary>
	/// Stops any held harmony tone and ignores further evaluations before moving on; after the last
	/// step the game finishes.
	/// </summary>
	private void NextStep()
	{
		StopSustainedMidiNotes();
		waitingForNote = false;

		int nextStepIndex = currentStepIndex + 1;
		if (nextStepIndex < chaseData.Steps.Count)
		{
			GoToStep(nextStepIndex);
		}
		else
		{
			FinishGame();
		}
	}

	/// <summary>
	/// Out-of-range indices are ignored. StopAllCoroutines ends any earlier playback before the new
	/// step starts; step types without a case do nothing.
	/// </summary>
	private void GoToStep(int stepIndex)
	{
		if(stepIndex < 0 || stepIndex >= chaseData.Steps.Count)
		{
			return;
		}


		StopAllCoroutines();
		
		currentStepIndex = stepIndex;
		var state = chaseData.Steps[currentStepIndex];
		
		switch(state.Type)
		{
			case AlphaStepData.StepType.PlayMidi:
				activeListenCoroutine = StartCoroutine(PlayMidiNoteAction(state.MidiInfo));
				break;
			case AlphaStepData.StepType.WaitForMidi:
				SetupVisibleMidiNotes(state.MidiInfo);
				StartWaitingForMidiNotes(state.MidiInfo);
				break;
			case AlphaStepData.StepType.PlayAndWaitForMidi:
				SetupVisibleMidiNotes(state.MidiInfo);
				buttonReplay.Hide();
				activeListenCoroutine = StartCoroutine(PlayAndWaitForMidiNoteAction(state.MidiInfo));
				break;
			case AlphaStepData.StepType.InfoMessage:
				DisplayMessages(state.MessageInfo);
				break;
			case AlphaStepData.StepType.PlayHarmonyAndWaitTarget:
				SetupHarmonyMidiNotes(state.MidiInfo);
				buttonReplay.Hide();
				activeListenCoroutine = StartCoroutine(PlayAndWaitForMidiNoteAction(state.MidiInfo, true));
				break;
		}
	}
	
	/// <summary>
	/// Demonstrates the step's notes with highlights and then waits for the player. Harmony notes
	/// 0.5 s and 1 s take 1 + 0.5 + 1 + 1 = 3.5 s before waiting begins; the shown "go!" adds 0.5
	/// s.
	/// </summary>
	IEnumerator PlayAndWaitForMidiNoteAction(List<MidiNote> midiNotes, bool isHarmonyMode = false)
	{
		if(midiNotes.Count <= 0)
		{
			yield break;
		}

		var curNoteInfo = TargetNotesLayoutSetup.GetElementAtIndex(waitForMidiIndex);
		if(curNoteInfo == null)
		{
			yield break;
		}

		// Stays in force for later steps until the next step of this kind.
		sectionContainsHarmony = isHarmonyMode;
		
		curNoteInfo.SetCurrent(false);
		for (int i = 0; i < midiNotes.Count; i++)
		{
			MidiNote note = midiNotes[i];

			curNoteInfo = TargetNotesLayoutSetup.GetElementAtIndex(i);
			if(curNoteInfo == null)
			{
				continue;
			}

			float duration = note.Duration;
			float harmonyDuration = isHarmonyMode ? duration + TargetPriorPlayTime : duration;
			curNoteInfo.Highlight(harmonyDuration);

			curNoteInfo = HarmonyNotesLayoutSetup.GetElementAtIndex(i);
			if(curNoteInfo != null)
			{
				curNoteInfo.Highlight(harmonyDuration);
			}

			if(isHarmonyMode)
			{
				PlayMidiNote(note, false, true, harmonyDuration);
				yield return new WaitForSeconds(TargetPriorPlayTime);
			}

			PlayMidiNote(note);
			yield return new WaitForSeconds(duration);
		}

		curNoteInfo = TargetNotesLayoutSetup.GetElementAtIndex(waitForMidiIndex);
		if(curNoteInfo == null)
		{
			yield break;
		}

		curNoteInfo.SetCurrent(true);
		StartWaitingForMidiNotes(midiNotes, false);

		if(!replayingSounds) // if replay is active, do not show "go!"
		{
			goText.localScale = Vector3.one;
			goText.RotateLocal(-15f);
			
			goText.gameObject.SetActive(true);
			goText.DOScaleX(1.5f, 0.5f);
			goText.DOScaleY(1.5f, 0.5f);
			goText.DOLocalRotate(new Vector3(0, 0, 15f), 0.5f);
			yield return new WaitForSeconds(0.5f);
			goText.gameObject.SetActive(false);
		}

		replayingSounds = false;
		buttonReplay.SetToListen();
		
		// The current note's harmony tone is held and evaluation resumed again, because
		// PlayMidiNote paused it.
		if(isHarmonyMode)
		{
			MidiNote note = midiNotes[waitForMidiIndex];
			PlayMidiNote(note, true, true);
			exerciseRunner.ResumeEvaluating();
		}

		Playing = true;
	}

	/// <summary>
	/// Moves the voice indicator: x follows progress across the current note, so anchors 0.2 to 0.4
	/// at progress 0.5 give 0.3. y changes only while the latest activity is above 0.7; the pitch
	/// is moved toward the chased note's octave and normalized within the visible area, so yMin 50,
	/// height 20 and pitch 62 give 0.6. Otherwise the previous height is kept.
	/// </summary>
	public void HandleVoiceEvaluationUpdate(VoiceEvaluationState state)
	{
		// Wel has not finished loading
		if (state.latestPitchCurvePointsMidi.Length <= 0
			|| state.latestPitchCurvePointsActivity.Length <= 0
			|| !Playing)
		{
			return;
		}

		Vector2 anchorMin = VoiceIndicatorRectTransform.anchorMin;
		Vector2 anchorMax = VoiceIndicatorRectTransform.anchorMax;

		float anchorX = 0.5f;
		var noteInfo = TargetNotesLayoutSetup.GetElementAtIndex(waitForMidiIndex);
		if(noteInfo != null)
		{
			float noteWidth = noteInfo.RectTransform.anchorMax.x - noteInfo.RectTransform.anchorMin.x;
			anchorX = noteInfo.RectTransform.anchorMin.x + noteWidth * noteInfo.Progress;
		}
		anchorMin.x = anchorX;
		anchorMax.x = anchorX;
		
		const float noteActivityThreshold = 0.7f;
		var startActive = state.latestPitchCurvePointsActivity.Last() > noteActivityThreshold;
		if(startActive)
		{
			var startMidi = VoiceEvaluator.TransposeToTargetNoteOctave(state.latestPitchCurvePointsMidi.Last(), 
				chasedEventMidi);
			var startMidiY = Mathf.Clamp(startMidi - visibleMidiArea.yMin, 0, visibleMidiArea.height);
			var startMidiProportinal = startMidiY / visibleMidiArea.height;
			anchorMin.y = startMidiProportinal;
			anchorMax.y = startMidiProportinal;
		}
		
		VoiceIndicatorRectTransform.DOAnchorMin(anchorMin, AnimationTime);
		VoiceIndicatorRectTransform.DOAnchorMax(anchorMax, AnimationTime);
	}

	/// <summary>
	/// Time since the previous callback counts as success if the accepted duration grew and as
	/// failure otherwise. The note is accepted once the accepted duration reaches its length; 1.2 s
	/// of 2 s gives progress 0.6.
	/// </summary>
	public void HandleEventEvaluated(EventSuccessAndTiming eventSuccessAndTiming)
	{
		if(!waitingForNote)
		{
			return;
		}
		
		var noteInfo = TargetNotesLayoutSetup.GetElementAtIndex(waitForMidiIndex);
		if(noteInfo == null)
		{
			return;
		}

		float evaluationTimeDelta = 0f;
		if (lastEvaluationTime.HasValue)
		{
			evaluationTimeDelta = Time.time - lastEvaluationTime.Value;
		}
		lastEvaluationTime = Time.time;

		if (eventSuccessAndTiming.AcceptedDuration == null)
		{
			Debug.LogError("eventSuccessAndTiming.AcceptedDuration is null");
			return;
		}

		// Success or not?
		var eventInProgressDuration = eventSuccessAndTiming.AcceptedDuration.Value.ToSeconds();
		if (eventInProgressDuration > eventProgressDuration)
		{
			successRecognitionDuration += evaluationTimeDelta;
		}
		else
		{
			failedRecognitionDuration += evaluationTimeDelta;
		}

		eventProgressDuration = eventInProgressDuration;

		float progress;
		if (eventProgressDuration >= eventTotalDuration)
		{
			MidiNoteWasAccepted();
			progress = 1;
			
			noteInfo.SetCurrent(false);
			// Expects at least two particle effects: one at the note and one at the voice
			// indicator.
			successParticles[0].ShowParticles(noteInfo.RectTransform.position);
			successParticles[1].ShowParticles(VoiceIndicatorRectTransform.position);
		}
		else
		{
			progress = Mathf.Clamp01(eventProgressDuration / eventTotalDuration);
		}
		noteInfo.Progress = progress;
	}

	public override void OnBackPressed()
	{
		// The back action opens the pause flow instead of closing the page.
		pauseTrigger.OnPauseActionTriggered();
	}

	/// <summary>
	/// In development mode, pressing G fills the stats with a full-success status for every note of
	/// every step (its whole duration as success, zero failure) and finishes the game.
	/// </summary>
	private void AllowInstantGameFinishInDevMode()
	{
		if (inputBroker == null)
		{
			return;
		}

		inputBroker.KeyDown(KeyCode.G)
			.Subscribe(_ =>
			{
				if (AppSettings.DevelopmentMode)
				{
					if(chaseData != null)
					{
						stepStatsBuffer.Clear();
						for (int i = 0; i < chaseData.Steps.Count; i++)
						{
							noteStatsBuffer.Clear();
							for (int n = 0; n < chaseData.Steps[i].MidiInfo.Count; n++)
							{
								noteStatsBuffer.Add(
									new ExerciseState.StepStatus(chaseData.Steps[i].MidiInfo[n].Duration, 0f));
							}

							stepStatsBuffer.Add(new ExerciseState.VisitedStepStatus(noteStatsBuffer.ToArray(), true));
						}
					}

					FinishGame();
				}
			})
			.AddTo(this);
	}

	/// <summary>
	/// Plays the success sound and grows "perfect" from 1 to 1.5 over one second, then hides the
	/// notes and shows the next section's title, which UpdateSection has already advanced to, for
	/// 0.9 s. It waits 1.1 s before NextStep, about 2.1 s in all.
	/// </summary>
	IEnumerator PlayOKAndGoToNextStep()
	{
		AudioEngine.Instance.GetEffect(ChaseAudioEngineExtensions.ChaseSoundEffect.GenericSuccess)
			.Play(AppSettings.SoundEffectVolume, false);
		perfectText.transform.localScale = Vector3.one;
		perfectText.SetActive(true);
		perfectText.transform.DOScaleX(1.5f, 1);
		perfectText.transform.DOScaleY(1.5f,1);

		yield return new WaitForSeconds(1f);

		TargetNotesLayoutSetup.HideAllNotes();
		HarmonyNotesLayoutSetup.HideAllNotes();
		perfectText.SetActive(false);
		
		string sectionTitle = currentSection < sectionTitles.Count ? sectionTitles[currentSection] : string.Empty;
		VoiceMinigameMessageMenuPage.ShowTitle(sectionTitle, 0.9f);

		yield return new WaitForSeconds(1.1f);

		NextStep();
	}
}
