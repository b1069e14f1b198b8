/*
 * Keeps the notation choices for piano and for guitar-like instruments and derives what the sheet
 * and tab views show. Piano notation is static and saved in PlayerPrefs under a key per profile
 * and per mission or song category. Guitar notation belongs to the instance: it is cached in a
 * nullable field, loaded lazily and saved when it changes, and task changes clear or override that
 * cache. Changes are announced through the static OnNotationChanged event. The constructor
 * subscribes to task changes and registers Instance, and Dispose undoes both.
 */
using System;
using UnityEngine;


public class NotationManager : INotationSettings, IDisposable, INotationProvider
{
    public enum PianoNotation
    {
        Standard,
        StandardColored,
        Blocks
    }

    public static PianoNotation CurrentPianoNotation { get; private set; }

    /// <summary>
    /// With save false the choice is applied but PlayerPrefs keeps the stored one, so a task
    /// recommendation or a category lookup never overwrites the saved value; notify false also
    /// skips the event.
    /// </summary>
    public static void SetPianoNotation(PianoNotation notation, bool save, bool notify = true)
    {
        CurrentPianoNotation = notation;

        if (save)
        {
            PlayerPrefs.SetInt(PianoPrefKey, (int)notation);
        }

        if (OnNotationChanged != null && notify)
        { OnNotationChanged(); }
    }

    public enum GuitarNotation
    {
        Fret,
        Note,
        FretNote,
        TabAndSheet,
        SheetAndFretboard,
        Sheet
    }

    // Whether the top half of the screen is occupied by TAB, Fretboard etc.
    public bool ShowingFretboard { get { return GuitarLikeInstrument && CurrentGuitarNotation == GuitarNotation.SheetAndFretboard; } }
    /// <summary>
    /// &amp;&amp; binds before ||, so this reads (guitar-like and TabAndStaff) or ShowingFretboard,
    /// and both halves need a guitar-like instrument.
    /// </summary>
    public bool IsTopHalfBusyWithGuitarLikeInstrument { get { return GuitarLikeInstrument && CurrentVisibleNotations == VisibleNotations.TabAndStaff || ShowingFretboard; } }

    private const string GuitarNotationPrefKey = "GuitarNotation";

    /// <summary>
    /// Null means not loaded yet or cleared by a task change; the next read then takes the saved
    /// value again.
    /// </summary>
    private GuitarNotation? guitarNotation;
    public GuitarNotation CurrentGuitarNotation
    {
        get
        {
            if (guitarNotation.HasValue)
            {
                return guitarNotation.Value;
            }

            // Without a stored value the default 0 is Fret; a stored int outside the enum, such as
            // 9, also falls back to Fret.
            GuitarNotation storedValue = (GuitarNotation)PlayerPrefs.GetInt(GuitarNotationPrefKey, 0);
            guitarNotation = Enum.IsDefined(typeof(GuitarNotation), storedValue) ? storedValue : GuitarNotation.Fret;
            return guitarNotation.Value;
        }
        private set
        {
            // Undefined values become Fret. Writing the value already cached neither saves nor
            // raises the event, while a write with an empty cache always does both.
            GuitarNotation notation = Enum.IsDefined(typeof(GuitarNotation), value) ? value : GuitarNotation.Fret;

            if (!guitarNotation.HasValue || guitarNotation.Value != notation)
            {
                guitarNotation = notation;
                PlayerPrefs.SetInt(GuitarNotationPrefKey, (int)guitarNotation);
                if (OnNotationChanged != null)
                { OnNotationChanged(); }
            }
        }
    }

    public static bool GuitarLikeInstrument { get { return InstrumentEx.MayUseTablature(ProfileManager.CurrentInstrument); } }
    public static bool IsVoice { get { return ProfileManager.CurrentInstrument == Instrument.Voice ? true : false; } }

    public enum TabLabeling
    {
        Fret,
        Note,
        FretAndNote
    }

    public TabLabeling CurrentTabLabeling
    {
        get
        {
            if (!GuitarLikeInstrument && !IsVoice)
            {
                // For an instrument that is neither guitar-like nor voice, this returns -1 cast to
                // the enum, a value outside its three members, in place of a labeling.
                return (TabLabeling)(-1);
            }

            switch (CurrentGuitarNotation)
            {
                case GuitarNotation.Fret:
                case GuitarNotation.TabAndSheet:
                case GuitarNotation.SheetAndFretboard:
                case GuitarNotation.Sheet:
                    return TabLabeling.Fret;
                case GuitarNotation.Note:
                    return TabLabeling.Note;
                case GuitarNotation.FretNote:
                    return TabLabeling.FretAndNote;
                default:
                    throw new Exception("Invalid GuitarNotation: " + CurrentGuitarNotation);
            }
        }
    }
    
    public static bool SheetUsesStandardNotation
    {
        get
        {
            if (GuitarLikeInstrument || IsVoice)
            { return true; }

            switch (CurrentPianoNotation)
            {
                case PianoNotation.Blocks:
                    return false;
                case PianoNotation.Standard:
                case PianoNotation.StandardColored:
                    return true;
                default:
                    throw new Exception("Invalid PianoNotation: " + CurrentPianoNotation);
            }
        }
    }

    public static bool SheetShowsColorHeads
    {
        get
        {
            // Blocks and StandardColored both colour note heads, plain Standard does not;
            // guitar-like and voice sheets never do.
            if (GuitarLikeInstrument || IsVoice)
            { return false; }

            switch (CurrentPianoNotation)
            {
                case PianoNotation.Blocks:
                case PianoNotation.StandardColored:
                    return true;
                case PianoNotation.Standard:
                    return false;
                default:
                    throw new Exception("Invalid PianoNotation: " + CurrentPianoNotation);
            }
        }
    }

    public enum VisibleNotations
    {
        Tab,
        Staff,
        TabAndStaff
    }

    public VisibleNotations CurrentVisibleNotations
    {
        get
        {
            // Other instruments only ever show the staff; for guitar-like and voice, Fret, Note
            // and FretNote reach the last branch and show tab only.
            if (!GuitarLikeInstrument && !IsVoice)
            {
                return VisibleNotations.Staff;
            }
            else if (CurrentGuitarNotation == GuitarNotation.TabAndSheet)
            {
                return VisibleNotations.TabAndStaff;
            }
            else if (CurrentGuitarNotation == GuitarNotation.SheetAndFretboard || CurrentGuitarNotation == GuitarNotation.Sheet)
            {
                return VisibleNotations.Staff;
            }
            else
            {
                return VisibleNotations.Tab;
            }
        }
    }

    public void CycleGuitarNotation()
    {
        // Steps to the next member and wraps: Sheet (5) gives 6 % 6 = 0, Fret. On small screens
        // the split layouts are replaced by Fret, so cycling from FretNote returns to Fret, and
        // SheetAndFretboard and Sheet are not reached by cycling there.
        GuitarNotation NotationToSet = (GuitarNotation)(((int)CurrentGuitarNotation + 1) % Enum.GetValues(typeof(GuitarNotation)).Length);
        if (ScreenUtil.IsSmallScreen() && (NotationToSet == GuitarNotation.SheetAndFretboard || NotationToSet == GuitarNotation.TabAndSheet))
        { NotationToSet = GuitarNotation.Fret; }
        CurrentGuitarNotation = NotationToSet;
    }

    public void SetGuitarNotation(GuitarNotation notation)
    {
        // Goes through the private setter, so the value is normalized, then saved and announced
        // only if it differs.
        CurrentGuitarNotation = notation;
    }
    
    public void CyclePianoNotation()
    {
        // Order is Standard, StandardColored, Blocks, then back to Standard; the result is saved
        // and announced.
        PianoNotation NotationToSet = (PianoNotation)(((int)CurrentPianoNotation + 1) % Enum.GetValues(typeof(PianoNotation)).Length);
        SetPianoNotation(NotationToSet, true);
    }

    private static string PianoPrefKey
    {
        get
        {
            // The key is per profile, and also per mission category while a mission is active
            // (otherwise per category of the song played last). For example, with a "Solo" mission
            // it is "PianoNotation_Solo_" followed by the profile id.
            string id = string.Empty;
            if (MissionManager.CurrentMission != null)
            {
                id = MissionManager.CurrentMission.Category + "_";
            }
            else if (!string.IsNullOrEmpty(playedSongCategory))
            {
                id = playedSongCategory + "_";
            }

            // A current profile must be loaded, since its Id ends the key.
            return "PianoNotation_" + id + SingletonBehaviour<ProfileManager>.Instance.Current.Id;
        }
    }

    private void HandleTaskChanged(Task task)
    {
        // No task or no recommendation: the cache is cleared so the saved guitar notation is read
        // again on next access.
        if (task == null || task.RecommendedNotation < 0)
        {
            guitarNotation = null;
            return;
        }

        SongTask songTask = task as SongTask;
        if (songTask == null || songTask.SongData == null)
        {
            guitarNotation = null;
            return;
        }

        // Written to the field directly, so the recommendation is neither saved nor announced; for
        // other instruments the cache keeps its value.
        if (GuitarLikeInstrument)
        { guitarNotation = (GuitarNotation)songTask.RecommendedNotation; }
    }

    /// <summary>The category of the song being played, which keys the saved piano notation outside missions.</summary>
    private static string playedSongCategory;

    /// <summary>
    /// A song is played: outside a mission the saved piano notation is the one of the song's category,
    /// so the piano takes the notation saved for that category (none saved: the current one stays).
    /// Not announced; the sheet music that calls it draws the song afterwards.
    /// </summary>
    public static void SetSongCategoryFromPlayedSong(Song song)
    {
        playedSongCategory = song.Category;
        if (ProfileManager.CurrentInstrument == Instrument.Piano && PlayerPrefs.HasKey(PianoPrefKey))
        {
            SetPianoNotation((PianoNotation)PlayerPrefs.GetInt(PianoPrefKey), false, false);
        }
    }

    public static void InitPianoNotation(Mission mission)
    {
        // Non-piano instruments keep their notation, but the event still fires.
        if (ProfileManager.CurrentInstrument != Instrument.Piano)
        {
            if (OnNotationChanged != null)
            { OnNotationChanged(); }
            return;
        }

        // Priority: the current task's recommendation, then the notation saved under the current
        // key, then StandardColored for Solo missions of level 1 or more, else Blocks. The result
        // is announced but not saved.
        PianoNotation NotationToSet = PianoNotation.Blocks;

        if (MissionManager.CurrentTask != null && MissionManager.CurrentTask.RecommendedNotation > -1)
        {
            NotationToSet = (PianoNotation)MissionManager.CurrentTask.RecommendedNotation;
        }
        else if (PlayerPrefs.HasKey(PianoPrefKey))
        {
            NotationToSet = (PianoNotation)PlayerPrefs.GetInt(PianoPrefKey);
        }
        else if (mission.Category == "Solo" && mission.Level >= 1)
        { NotationToSet = PianoNotation.StandardColored; }
         
        SetPianoNotation(NotationToSet, false);
    }
    
    /// <summary>
    /// Static, so one event serves the static setters and every instance.
    /// </summary>
    public static event Action OnNotationChanged;

    /// <summary>OnNotationChanged as a stream (one Unit a change), for the pages injected with this manager.</summary>
    public UniRx.IObservable<UniRx.Unit> NotationChanged
    {
        // Each subscription adds a handler to the static event and removes it when the
        // subscription is disposed.
        get { return UniRx.Observable.FromEvent(h => OnNotationChanged += h, h => OnNotationChanged -= h); }
    }

    /// <summary>The notation manager the scene's container made (its callers read the instance members through it).</summary>
    public static NotationManager Instance { get; private set; }

    public void Dispose()
    { MissionManager.OnTaskChanged -= HandleTaskChanged; if (Instance == this) { Instance = null; } }

    public NotationManager()
    { MissionManager.OnTaskChanged += HandleTaskChanged; Instance = this; }
}
