/*
 * Tracks the tuning the player's instrument is taken to be in and compares it with the tuning the
 * loaded exercise needs, shifted by the exercise's capo or by a transposition. An instrument
 * switch resets the tracked tuning to the instrument's standard open-string notes, and a loaded
 * exercise is stored for the later checks. Each string the tuner reports as tuned copies that
 * string's note from the required tuning last shown in the popup, so ShowTuningInfos must run
 * before tuned strings are recorded. The popup status set by CloseTuningInfos decides whether
 * transposition replaces the capo.
 */
using System;

public class TunerController : SingletonBehaviour<TunerController> {

	public enum TuningInfoPopupStatus {
		Closed,
		Showing,
		ClosedUserChoseToTune,
		ClosedUserChoseToPlay,
		ClosedUserChoseToTranspose,
		ClosedUserChoseToGoBack
	}

	/// <summary>
	/// Static, so these tuning arrays are shared by every instance; entries follow the instrument's
	/// string order.
	/// </summary>
	private static sbyte[] currentTuning;
	private static sbyte[] latestRequiredTuning;

	private TunerController.TuningInfoPopupStatus tuningInfoPopupStatus;
	private ExerciseScoreData currentExcercise;

	public TunerController() {  
		// default guitar tuning
		sbyte[] deftuning = InstrumentEx.GetStandardOpenStringNotes(Instrument.Guitar);
		// Sized once from the guitar's string count; ResetTuning later copies into this array
		// instead of replacing it.
		currentTuning = new sbyte[deftuning.Length]; 
		// Does nothing while the current instrument is None.
		ProfileManager_CurrentInstrumentChanged ();

	}

	void Awake() {
		RegisterSingleton ();
		ProfileManager.InstrumentSwitched += ProfileManager_CurrentInstrumentChanged;
		TunerHistory.OnOneStringTuned += TunerHistory_OnOneStringTuned;
		MainGameplayController.OnExerciseDataLoaded += ExerciseDataLoaded;
	}

	void OnDestroy(){
		ProfileManager.InstrumentSwitched -= ProfileManager_CurrentInstrumentChanged;
		TunerHistory.OnOneStringTuned -= TunerHistory_OnOneStringTuned;
		MainGameplayController.OnExerciseDataLoaded -= ExerciseDataLoaded;
		UnregisterSingleton ();
	}
	public void Reset(){
		tuningInfoPopupStatus = TunerController.TuningInfoPopupStatus.Closed;
		latestRequiredTuning = null;
	}

	public void ResetTuning() {
		currentExcercise = null;
		sbyte[] defTuning = InstrumentEx.GetStandardOpenStringNotes(ProfileManager.CurrentInstrument);
		Array.Copy(defTuning, currentTuning, defTuning.Length);
	}

	public bool ShouldShowTuningInfos() {
        // Shown whenever retuning is needed; otherwise only when the popup is not locked and the
        // exercise needs an alternate tuning or a capo.
        return this.ShouldTune() || !TuningInformationPopup.IsLocked && (this.UseAlternateTuning() || this.GetCapoHeight() != 0);
    }
	public void ShowTuningInfos() {
		tuningInfoPopupStatus = TunerController.TuningInfoPopupStatus.Showing;
		sbyte[] required = GetRequiredTuning();
		TuningInformationPopup.Show(UseAlternateTuning(), GetCapoHeight(), IsTranspositionPossible(), ShouldTune(), Tuning.GetName(required), Tuning.GetTuning(required).HumanReadableStrings(" "));

		// Stored so that TunerHistory_OnOneStringTuned copies notes from the tuning the player was
		// shown; Reset clears it again.
		latestRequiredTuning = required;
	}

	/// <summary>
	/// Tells the player to put a capo on the given fret before the song plays: the tuning
	/// information popup with the capo and the tuning of the song's exercise track; onDone runs
	/// when the player goes on.
	/// </summary>
	public void ShowCapoInfo(ExerciseDataNew song, int capoHeight, Action onDone) {
		sbyte[] tuning = song.Score.GetStringTuning(song.ExerciseTrackId).GetOldFormat();
		TuningInformationPopup.Show(false, capoHeight, false, false, Tuning.GetName(tuning), Tuning.GetTuning(tuning).HumanReadableStrings(" "), onDone);
	}

	public void CloseTuningInfos(TunerController.TuningInfoPopupStatus tInfoStatus) {
		tuningInfoPopupStatus = tInfoStatus;
		SimpleMenuPage<TuningInformationPopup>.Hide();
	}

	public TunerController.TuningInfoPopupStatus GetTuningInfoStatus() {
		return tuningInfoPopupStatus;
	}

	public bool ShouldTune() {
		bool tuningDiffers = false;

		sbyte[] req = GetRequiredTuning();
		// Compares only as many strings as the required tuning has. With no exercise, req is
		// currentTuning itself, so the result is false.
		for (int i = 0; i < req.Length; i++) {
			if (req [i] != currentTuning [i]) {
				tuningDiffers = true;
				break;
			}
		}
		return tuningDiffers;
	}

	public bool UseAlternateTuning() {
		if (currentExcercise == null) {
			return false;
		} else {
			return GuitarProFileTool.IsNotesInAlternativeTuning(this.GetRequiredTuning(), ProfileManager.CurrentInstrument);
		}
	}

	public int GetCapoHeight() {
		return (this.currentExcercise == null) ? 0 : this.currentExcercise.CapoHeight;
	}

	public bool UserChoseToUseCapo() {
				return this.GetCapoHeight() > 0 && tuningInfoPopupStatus != TunerController.TuningInfoPopupStatus.ClosedUserChoseToTranspose;
	}

	public sbyte[] GetRequiredTuning(bool applyTransposition = false) {
		// The transposition height is used only when the caller asks for it and the player closed
		// the popup choosing to transpose; otherwise the capo height is used.
		int semitoneShift = (applyTransposition && this.tuningInfoPopupStatus == TunerController.TuningInfoPopupStatus.ClosedUserChoseToTranspose) ? this.GetTranspositionHeight() : this.GetCapoHeight();
		if (currentExcercise == null) {
			// Returns the shared array itself, so callers that write to the result change the
			// tracked tuning.
			return currentTuning;
		}
		sbyte[] tuningNotes = this.currentExcercise.GetTuningNotes();
		sbyte[] requiredTuning = new sbyte[tuningNotes.Length];
		for (int i = 0; i < tuningNotes.Length; i++) {
			// Each open-string note is lowered by the shift, e.g. note 45 with capo 2 gives 43.
			requiredTuning [i] = (sbyte)((int)tuningNotes [i] - semitoneShift);
		}
		return requiredTuning;
	}

	public bool IsTranspositionPossible() {
		// Songs whose audio is a YouTube link are never offered transposition.
		if (IsYoutubeSong ()) {
			return false;
		}
		bool usesAlternateTuning = this.UseAlternateTuning();
		int capoHeight = this.GetCapoHeight();
		// Without a capo, an alternate tuning can be transposed only if one semitone shift maps
		// the standard tuning onto it; with a capo, only standard tuning qualifies.
		if (capoHeight == 0 && usesAlternateTuning) {
			return TuningChanger.GetSingleTuningTransposeSemitones<sbyte>(InstrumentEx.GetStandardOpenStringNotes(ProfileManager.CurrentInstrument), this.GetRequiredTuning(false)).HasValue;
		}
		return (capoHeight != 0 && !usesAlternateTuning);
	}

	public int GetTranspositionHeight() {
		int result = GetCapoHeight ();
		// Without a capo the height is the single-tuning shift, or 0 when no such shift exists.
		if (result == 0) {
			int? semitones = TuningChanger.GetSingleTuningTransposeSemitones<sbyte>(InstrumentEx.GetStandardOpenStringNotes(ProfileManager.CurrentInstrument), this.GetRequiredTuning(false));
			return (semitones != null) ? semitones.GetValueOrDefault() : 0;
		}
		return result;
	}

	////-' Event Handlers '-////

	void ProfileManager_CurrentInstrumentChanged () {
		if (ProfileManager.CurrentInstrument == Instrument.None) {
			return;
		}
		ResetTuning ();
		LanleTor.Instance.GetExerciseSong ().GetWelEvaluator ().SetEvaluatedInstrument (ProfileManager.CurrentInstrument);
	}

	private void TunerHistory_OnOneStringTuned(int stringIndex){
		// Tuned strings are ignored until a popup has shown a required tuning since the last
		// Reset.
		if (latestRequiredTuning != null) {
			// The tuner counts strings from the opposite end: on a six-string instrument, tuner
			// index 0 maps to index 5.
			int InstrumentStringIndex = InstrumentEx.GetStringCount (ProfileManager.CurrentInstrument) - 1 - stringIndex;
			currentTuning [InstrumentStringIndex] = latestRequiredTuning [InstrumentStringIndex];
		} 
	}

	private  bool IsYoutubeSong(){
		Song loadedSongData = MainGameplayController.Instance.LoadedSongData;
		return loadedSongData != null && loadedSongData.SongAudioLink != null && loadedSongData.SongAudioLink.AudioUrlType == SongAudioLink.AudioLinkType.YouTube;
	}

	private void ExerciseDataLoaded(Song song, ExerciseScoreData exercise) {
		currentExcercise = exercise;
	}
}
