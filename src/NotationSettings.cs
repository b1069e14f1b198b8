/*
 * Holds the player's notation choices for piano and guitar-like instruments, and derives from them
 * what gameplay shows. The piano choice lives in a static property and is saved only on request,
 * under a PlayerPrefs key built from the current mission category and profile id at call time. The
 * guitar choice is read from and written to PlayerPrefs on every access. The derived properties
 * branch on GuitarLikeInstrument first. Every change made through the setters here raises
 * OnNotationChanged, unless a piano caller turns notification off.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class NotationSettings
{
    public enum PianoNotation
    {
        Standard,
        StandardColored,
        Blocks
    }
    
    public enum TabLabeling
    {
        Fret,
        Note,
        FretAndNote
    }
    
    public enum GuitarNotation
    {
        Fret,
        Note,
        FretNote,
        TabAndSheet,
        SheetAndFretboard,
        Count
    }

    public enum VisibleNotations
    {
        Tab,
        Staff,
        TabAndStaff
    }

    /// <summary>
    /// Kept only in memory, so it stays Standard, the enum default, until SetCurrentPianoNotation
    /// or ApplyNotationPrefForMission runs.
    /// </summary>
    public static PianoNotation CurrentPianoNotation { get; private set; }

    private const string GuitarPrefKey = "GuitarNotation";

    public static event Action OnNotationChanged;

    /// <summary>
    /// With persist false the change lasts only for this session. With persist true the value is
    /// written under PianoPrefKey as it evaluates now, i.e. the key of whatever mission and profile
    /// are current.
    /// </summary>
    public static void SetCurrentPianoNotation(PianoNotation notation, bool persist, bool notifyListeners = true)
    {
        NotationSettings.CurrentPianoNotation = notation;
        
        if( persist )
        {
            PlayerPrefs.SetInt( PianoPrefKey, (int)notation );
        }

        if( NotationSettings.OnNotationChanged != null && notifyListeners )
        {
            NotationSettings.OnNotationChanged();
        }
    }

    public static GuitarNotation CurrentGuitarNotation
    {
        get
        {
            // Defaults to Fret (0). Any stored value at or past SheetAndFretboard, including
            // Count, comes back as Fret.
            var notation = (GuitarNotation) PlayerPrefs.GetInt( GuitarPrefKey, 0 );
            
            if( notation >= GuitarNotation.SheetAndFretboard )
            {
                notation = GuitarNotation.Fret;
            }

            return notation;
        }
        private set
        {
            PlayerPrefs.SetInt( GuitarPrefKey, (int)value );
            // The value is stored before the event is sent, so the event's CurrentTabLabeling
            // reflects the new choice.
            MixpanelAnalytics.SendEvent( "Note Name Used", "Game", string.Empty, new Dictionary<string, string> { { "noteMode", CurrentTabLabeling.ToString() } }, true, false );

            if( NotationSettings.OnNotationChanged != null )
            {
                NotationSettings.OnNotationChanged();
            }
        }
    }

    /// <summary>
    /// Mission category "Solo" with profile id "p1" gives "PianoNotation_Solo_p1", and with no
    /// mission the key is "PianoNotation_p1". Throws NullReferenceException when no profile is
    /// current.
    /// </summary>
    private static string PianoPrefKey
    {
        get
        {
            var missionType = string.Empty;
            if( MissionManager.CurrentMission != null )
            {
                missionType = MissionManager.CurrentMission.Category + "_";
            }
            
            return "PianoNotation_" + missionType + ProfileManager.Instance.Current.Id;
        }
    }

    public static bool GuitarLikeInstrument
    {
        get { return ProfileManager.CurrentInstrument == Instrument.Guitar || ProfileManager.CurrentInstrument == Instrument.Bass || ProfileManager.CurrentInstrument == Instrument.ElectricGuitar; }
    }

    public static TabLabeling CurrentTabLabeling
    {
        get
        {
            if( !GuitarLikeInstrument )
            {
                // Instruments that are not guitar-like get -1 cast to TabLabeling, which matches
                // none of its named members.
                return (TabLabeling)( -1 );
            }

            switch( CurrentGuitarNotation )
            {
                case GuitarNotation.Fret:
                case GuitarNotation.TabAndSheet:
                case GuitarNotation.SheetAndFretboard:
                    return TabLabeling.Fret;
                case GuitarNotation.Note:
                    return TabLabeling.Note;
                case GuitarNotation.FretNote:
                    return TabLabeling.FretAndNote;
            }

            throw new Exception( "Invalid GuitarNotation: " + CurrentGuitarNotation );
        }
    }

    /// <summary>
    /// Only the piano Blocks mode turns standard notation off.
    /// </summary>
    public static bool SheetUsesStandardNotation
    {
        get
        {
            if( GuitarLikeInstrument ) // Guitar, Bass Guitar, Electric Guitar
            {
                return true;
            }

            switch( CurrentPianoNotation )
            {
                case PianoNotation.Standard:
                case PianoNotation.StandardColored:
                    return true;
                case PianoNotation.Blocks:
                    return false;
            }

            throw new Exception( "Invalid PianoNotation: " + CurrentPianoNotation );
        }
    }

    /// <summary>
    /// Colored heads appear for piano StandardColored and Blocks, never for guitar-like
    /// instruments.
    /// </summary>
    public static bool SheetShowsColorHeads
    {
        get
        {
            if( GuitarLikeInstrument ) // Guitar, Bass Guitar, Electric Guitar
            {
                return false;
            }

            switch( CurrentPianoNotation )
            {
                case PianoNotation.Standard:
                    return false;
                case PianoNotation.StandardColored:
                case PianoNotation.Blocks:
                    return true;
            }

            throw new Exception( "Invalid PianoNotation: " + CurrentPianoNotation );
        }
    }

    /// <summary>
    /// The combination of music notation used for gameplay (tab, sheet, or tab and sheet).
    /// </summary>
    public static VisibleNotations CurrentVisibleNotations
    {
        get
        {
            if( !GuitarLikeInstrument) // Guitar, Bass Guitar, Electric Guitar
            {
                // Piano should always be sheet music only
                return VisibleNotations.Staff;
            }

            // Guitar-like instruments show tab alone unless TabAndSheet is chosen.
            if( CurrentGuitarNotation == GuitarNotation.TabAndSheet )
            {
                return VisibleNotations.TabAndStaff;
            }
            if( CurrentGuitarNotation == GuitarNotation.SheetAndFretboard )
            {
                return VisibleNotations.Staff;
            }

            return VisibleNotations.Tab;
        }
    }

    public static void AdvanceGuitarNotation()
    {
        // Enum.GetNames counts all six names, including Count, so the modulus is 6. From
        // TabAndSheet (3) the next value is 4, SheetAndFretboard, which is replaced by Fret, so
        // the cycle is Fret, Note, FretNote, TabAndSheet, Fret.
        GuitarNotation next = (GuitarNotation)((int)(CurrentGuitarNotation + 1) % Enum.GetNames( typeof( GuitarNotation ) ).Length);

        if( next == GuitarNotation.SheetAndFretboard )
        {
            next = GuitarNotation.Fret;
        }

        CurrentGuitarNotation = next;
    }

    public static void AdvancePianoToColoredNotation()
    {
        // With three names the cycle is Standard, StandardColored, Blocks, Standard. Each step is
        // persisted and notifies listeners.
        PianoNotation newValue = (PianoNotation)((int)(CurrentPianoNotation + 1) % Enum.GetNames( typeof( PianoNotation ) ).Length);
        SetCurrentPianoNotation( newValue, true );
    }

    public static void ApplyNotationPrefForMission( Mission mission )
    {
        // The key comes from MissionManager.CurrentMission, not from the mission argument. The argument
        // only chooses the default.
        if( !PlayerPrefs.HasKey( PianoPrefKey ) )
        {
            // With nothing stored, Solo missions of level 1 or higher default to StandardColored
            // and all others to Blocks. The default is not persisted, so it is recomputed on each
            // call until a choice is saved.
            if( mission.Category == "Solo" && mission.Level >= 1 )
            {
                SetCurrentPianoNotation( PianoNotation.StandardColored, false );
            }
            else
            {
                SetCurrentPianoNotation( PianoNotation.Blocks, false );
            }
        }
        else
        {
            // The stored int is cast back directly. The derived piano properties throw for any
            // value that is not a named PianoNotation.
            SetCurrentPianoNotation( (PianoNotation) PlayerPrefs.GetInt( PianoPrefKey ), false );
        }
    }
}
