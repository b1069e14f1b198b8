/*
 * Tracks which tuning the player's strings are thought to be in. Before a song, it decides whether
 * to show a tuning/capo popup and waits for the player's choice. ShowTuningInfoIfNeeded wraps
 * ShowTuningInfo in an observable; that shows the popup, sets the status to Showing and records
 * the required tuning, and WaitForTuning then polls each frame until UpdatePopupStatus changes the
 * status. Tuning opens the tuner page, while transposing writes an adjusted tuning and a negative
 * semitone shift into the gameplay state. Tuned-string events copy the recorded target notes into
 * the static currentTuning, so a later check can skip the popup.
 */
using UniRx;
using UnityEngine;
using System;
using Zenject;
using System.Collections;
using System.Linq;

public class TunerController : SingletonBehaviour<TunerController> {
    public enum TuningInfoPopupStatus { Closed, Showing, ClosedUserChoseToTune, ClosedUserChoseToTranspose, ClosedUserChoseToGoBack }

    /// <summary>
    /// Shared by all instances because it is static; ResetTuning fills it with standard notes and
    /// TunerHistory_OnOneStringTuned overwrites single strings.
    /// </summary>
    static sbyte[] currentTuning;
    /// <summary>
    /// Set when the popup is shown and cleared by Reset; while it is null, tuned-string events
    /// change nothing.
    /// </summary>
    static sbyte[] latestRequiredTuning;

    TuningInfoPopupStatus tuningInfoPopupStatus;

    /// <summary>
    /// Sizes the array for a guitar first; the handler then resets it for the current instrument
    /// unless that instrument is None.
    /// </summary>
    public TunerController() {
        sbyte[] rentTuning = InstrumentEx.GetStandardOpenStringNotes(Instrument.Guitar);
        currentTuning = new sbyte[rentTuning.Length];

        ProfileManager_CurrentInstrumentChanged();
    }

    [Inject]
    public void Initialize(TunerHistory tunerHistory) {
        // AddTo ties the subscription to this component, so tuned-string events stop once it is
        // destroyed.
        tunerHistory.ActiveTuner
            .SelectAndSwitchWhereNotNull(t => t.StringTuned)
            .Subscribe(TunerHistory_OnOneStringTuned)
            .AddTo(this);
    }

    void Awake ( ) {
        RegisterSingleton ( );

        ProfileManager.InstrumentSwitched += ProfileManager_CurrentInstrumentChanged;
    }

    void OnDestroy ( ) {
        ProfileManager.InstrumentSwitched -= ProfileManager_CurrentInstrumentChanged;

        UnregisterSingleton ( );
    }

    // Called from unity editor.
    void Reset ( ) {
        // In case they start the song after becoming out of tune in the previous attempt.
        tuningInfoPopupStatus = TuningInfoPopupStatus.Closed;
        latestRequiredTuning = null;
    }

    public void ResetTuning ( ) {
        var rentTuning = InstrumentEx.GetStandardOpenStringNotes(ProfileManager.CurrentInstrument);

        // Allocates only when the string count differs; otherwise the existing array is
        // overwritten in place.
        if(currentTuning == null || currentTuning.Length != rentTuning.Length) {
            currentTuning = new sbyte[rentTuning.Length];
        }

        Array.Copy(rentTuning, currentTuning, rentTuning.Length);
    }

    public IObservable<bool> ShowTuningInfoIfNeeded(ISongLevelState gameplayState) {
        // Defer makes the check run at subscription time, not at call time. Emits true when no
        // popup is needed, otherwise the popup's result.
        return Observable.Defer(() => ShouldShowTuningInfo(gameplayState.LoadedSongData.SongAndScore)
            ? RxCoroutine.Create<bool>(onFinished => ShowTuningInfo(gameplayState, onFinished))
            : Observable.Return(true)
        );
    }

    public bool ShouldShowTuningInfo(ISongAndScore song) {
        // On a tunable instrument, a capo forces the popup even when the strings already match.
        var usingCapo = GetCapoHeight(song) != 0;
        return InstrumentEx.IsTunable(ProfileManager.CurrentInstrument) && 
               (usingCapo || !UserHasTunedToSong(song));
    }

    public void ShowCapoInfo(ISongAndScore song, int capoHeight, Action onDone) {
        var tuningName = GetTuningName(song);

        var tuningNotes = Tuning.GetTuning(GetRequiredTuning(song)).HumanReadableStrings(" ");

        TuningInformationPopup.Show(false, capoHeight, false, false, tuningName, tuningNotes, onDone);
    }

    IEnumerator ShowTuningInfo(ISongLevelState gameplayState, Action<bool> onFinished) {
        ISongAndScore song = gameplayState.LoadedSongData.SongAndScore;
        Song songDefinition = gameplayState.LoadedSongData.Song;

        bool useAlternateTuning = UseAlternateTuning(song);
        int capoHeight = GetCapoHeight(song);
        bool isTranspositionPossible = IsTranspositionPossible(song, songDefinition);
        bool userHasNotTunedToSong = !UserHasTunedToSong(song);

        var tuningName = GetTuningName(song);
        var tuningNotes = Tuning.GetTuning(GetRequiredTuning(song)).HumanReadableStrings(" ");

        TuningInformationPopup.Show(useAlternateTuning, capoHeight, isTranspositionPossible, userHasNotTunedToSong, tuningName, tuningNotes, null);

        tuningInfoPopupStatus = TuningInfoPopupStatus.Showing;
        // Kept so that each string the player tunes can be set to its target note.
        latestRequiredTuning = GetRequiredTuning(song);

        // Do nothing so long as the popup is shown.
        return WaitForTuning(song, gameplayState, ( ) => onFinished(tuningInfoPopupStatus != TuningInfoPopupStatus.ClosedUserChoseToGoBack));
    }

    string GetTuningName(ISongAndScore song) {
        var tuningName = Tuning.GetName(GetRequiredTuning(song));
        // A line break is prefixed only when a name exists, so an unnamed tuning adds no empty
        // line.
        if(tuningName != string.Empty) {
            tuningName = "\n" + tuningName;
        }

        return tuningName; 
    }

    IEnumerator WaitForTuning(ISongAndScore song, ISongLevelState gameplayState, Action onFinished) {
        // Polls once per frame; only UpdatePopupStatus, called from outside, ends the loop.
        while(tuningInfoPopupStatus == TuningInfoPopupStatus.Showing) {
            yield return null;
        }

        if(tuningInfoPopupStatus == TuningInfoPopupStatus.ClosedUserChoseToTune) {
            TunerMenuPage.Show(MenuPageEnum.Gameplay, onFinished);
        } else {
            // We do nothing if they chose to go back and are sent off to the song list.


            if(tuningInfoPopupStatus == TuningInfoPopupStatus.ClosedUserChoseToTranspose) {
                // With preChecked and the transpose status, the notes are shifted by the
                // transposition height, and the song is played that many semitones lower.
                gameplayState.Tuning = GetRequiredTuning(song, true);
                gameplayState.TransposeSemitones = -GetTranspositionHeight(song);
            }

            onFinished();
        }
    }

    public void UpdatePopupStatus(TuningInfoPopupStatus popupStatus ) {
        tuningInfoPopupStatus = popupStatus;
    }

    bool UserHasTunedToSong(ISongAndScore song) {
        // SequenceEqual compares note by note, so differing string counts never match.
        return GetRequiredTuning(song).SequenceEqual(currentTuning);
    }

    bool UseAlternateTuning(ISongAndScore song) {
        if(song == null) {
            return false;
        }

        return GetRequiredTuning(song).IsNotesInAlternativeTuning(ProfileManager.CurrentInstrument);
    }

    int GetCapoHeight(ISongAndScore song) {
        if(song == null) {
            return 0;
        }

        return song.OriginalScore.CapoHeight(song.ExerciseTrackId);
    }

    public bool UserChoseToUseCapo(ISongAndScore song) {
        if(song == null) {
            return false;
        }

        if(GetCapoHeight(song) <= 0) {
            return false;
        }

        // A capo counts as used unless the player chose to transpose instead.
        return tuningInfoPopupStatus != TuningInfoPopupStatus.ClosedUserChoseToTranspose;
    }

    public sbyte[] GetRequiredTuning(ISongAndScore song, bool preChecked = false) {

        // The height is computed before the null check; GetCapoHeight returns 0 for a null song.
        int capoHeight = preChecked && tuningInfoPopupStatus == TuningInfoPopupStatus.ClosedUserChoseToTranspose
            ? GetTranspositionHeight(song)
            : GetCapoHeight(song);

        if(song == null) {
            return currentTuning;
        }

        sbyte[] tuningNotes = song.OriginalScore.GetTuningNotes(song.ExerciseTrackId);
        
        if(tuningNotes == null) {
            return currentTuning;
        }

        sbyte[] adjustedTuningNotes = new sbyte[tuningNotes.Length];

        for(int i = 0; i < tuningNotes.Length; i++) {
            // Only non-negative notes are lowered by the capo; negative entries are kept as they
            // are. For example, 52 with capo 3 becomes 49.
            adjustedTuningNotes[i] = tuningNotes[i] >= 0
                ? (sbyte)(tuningNotes[i] - capoHeight)
                : tuningNotes[i];
        }

        return adjustedTuningNotes;
    }

    bool IsTranspositionPossible(ISongAndScore song, Song songDefinition) {
        // Procedural songs can never be transposed.
        if(songDefinition.IsProcedural()) {
            return false;
        }

        var useAlternateTuning = UseAlternateTuning(song);
        var capoHeight = GetCapoHeight(song);

        // Standard tuning with alternate tuning in file.
        if(capoHeight == 0 && useAlternateTuning) {
            sbyte[] standardTuningNotes = InstrumentEx.GetStandardOpenStringNotes(ProfileManager.CurrentInstrument);
            return standardTuningNotes.GetSingleTuningTransposeSemitones(GetRequiredTuning(song)).HasValue;
        }

        // Capo with standard tuning in file.
        else if(capoHeight != 0 && !useAlternateTuning) {
            return true;
        }

        return false;
    }

    int GetTranspositionHeight(ISongAndScore song) {
        var capoHeight = GetCapoHeight(song);
        // A capo height wins; otherwise the single shift from standard tuning is used, or 0 when
        // there is none.
        if(capoHeight != 0) {
            return capoHeight;
        }

        sbyte[] standardTuningNotes = InstrumentEx.GetStandardOpenStringNotes(ProfileManager.CurrentInstrument);
        var transposeSemitones = standardTuningNotes.GetSingleTuningTransposeSemitones(GetRequiredTuning(song));

        return transposeSemitones.HasValue
            ? transposeSemitones.Value
            : 0;
    }


    void ProfileManager_CurrentInstrumentChanged() {
        // Switching to None leaves the current tuning untouched.
        if(ProfileManager.CurrentInstrument == Instrument.None) {
            return;
        }

        ResetTuning();
        WelEvaluatorEx.SetInstrument(LanleTor.World.GetMain().GetWelEvaluator(), ProfileManager.CurrentInstrument);
    }

    private void TunerHistory_OnOneStringTuned(TunedStringEvent tunedString) {
        if(latestRequiredTuning != null) {
            // String indices run in reverse: with 6 strings, index 0 updates slot 5. Only that
            // string's slot takes the required note.
            int ilast = InstrumentEx.GetStringCount(ProfileManager.CurrentInstrument) - 1 - tunedString.StringIndex;
            currentTuning[ilast] = latestRequiredTuning[ilast];
        }
    }
}
