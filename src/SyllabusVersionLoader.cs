/*
 * Loads a named syllabus version for an instrument, first switching the profile's instrument when
 * it differs and deferring the load until the syllabus manager reports its load finished.
 */
using UnityEngine;
using Zenject;


public class SyllabusVersionLoader
{
    private string syllabusVersion;

    public void LoadSyllabus(Instrument instrument, string version, bool draft)
    {
        var af = GetVersionName(version, draft);

        // Stored before the switch because the finish callback reads it later.
        this.syllabusVersion = af;
        if (!SwitchInstrumentIfNeeded(instrument))
        {
            LoadSyllabusVersion(af);
        }
    }

    private bool SwitchInstrumentIfNeeded(Instrument instrument)
    {
        if (instrument == ProfileManager.CurrentInstrument)
        {
            return false;
        }

        SyllabusManager.OnSyllabusLoadFinished += OnSyllabusLoadFinished;
        SingletonBehaviour<ProfileManager>.Instance.SwitchInstrument(instrument, null);
        return true;
    }

    private void LoadSyllabusVersion(string version)
    {
        SingletonBehaviour<SyllabusManager>.Instance.LoadSpecificVersion(version, false);
    }

    private void OnSyllabusLoadFinished(bool success)
    {
        SyllabusManager.OnSyllabusLoadFinished -= OnSyllabusLoadFinished;
        LoadSyllabusVersion(syllabusVersion);
    }

    private static string GetVersionName(string version, bool draft)
    {
        // Null, empty or "main" map to "main" or "draft"; any other version gets "-draft" appended
        // when draft, so "x" becomes "x-draft".
        if (string.IsNullOrEmpty(version) || version == "main")
        {
            return draft ? "draft" : "main";
        }

        if (draft)
        {
            return version + "-draft";
        }

        return version;
    }
}
