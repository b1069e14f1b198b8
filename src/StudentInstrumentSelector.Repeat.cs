/*
 * Builds one button per instrument of a roster student and marks the current instrument as
 * selected. When another instrument is clicked, it asks TeacherProfileManager to change the
 * student's instrument.
 */
using DSP;
using UnityEngine;
using UnityEngine.UI;

public class StudentInstrumentSelector : MonoBehaviour
{
    public StudentInstrumentButton InstrumentButtonPrefab;

    CClassRosterEntry profile;

    public void Init(CClassRosterEntry instance)
    {
        profile = instance;

        // Clear existing
        foreach (Transform child in transform)
        {
            // Unity destroys these at the end of the frame, so old children still exist while the
            // new buttons are added.
            Destroy(child.gameObject);
        }

        foreach (var instrument in instance.Instruments)
        {
            var button = InstantiateExtensions.InstantiateAndPrepare<StudentInstrumentButton>(gameObject, InstrumentButtonPrefab);
            button.Instrument = instrument;
            button.Callback = SelectInstrument;
            // Only the button matching the student's CurrentInstrument starts selected.
            button.Selected = button.Instrument == instance.CurrentInstrument;
        }
    }

    void SelectInstrument(Instrument instrument)
    {
        // Clicking the current instrument does nothing; the buttons' selection is not changed
        // here.
        if (instrument != profile.CurrentInstrument)
        {
            TeacherProfileManager.Instance.ChangeStudentInstrument(profile, instrument);
        }
    }
}
