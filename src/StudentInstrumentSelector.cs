/*
 * Rebuilds a row of instrument buttons for a student and turns a click into a change of that
 * student's current instrument. Init destroys the existing children and instantiates one
 * StudentInstrumentButton per instrument in the profile. It marks the button whose instrument
 * equals CurrentInstrument as selected and routes every click to SelectInstrument.
 */
using UnityEngine;

public class StudentInstrumentSelector : MonoBehaviour
{
    public StudentInstrumentButton InstrumentButtonPrefab;

    private Student profile;

    /// <summary>
    /// Initializes the StudentInstrumentSelector.
    /// </summary>
    public void Init(Student profile) {
        // check whether has not been destroyed to avoid errors
        if (this == null)
        {
            return;
        }

        // The profile is kept so that SelectInstrument can compare the clicked instrument with the
        // student's current one.
        this.profile = profile;

        foreach (Transform child in this.transform)
        {
            Destroy(child.gameObject);
        }

        foreach (Instrument instrument in profile.Instruments)
        {
            StudentInstrumentButton button = InstantiateExtensions.InstantiateAndPrepare<StudentInstrumentButton>(
                this.gameObject, 
                this.InstrumentButtonPrefab,
                false,
                null
            );
            button.Instrument = instrument;
            button.Callback = this.SelectInstrument;
            button.Selected = button.Instrument == profile.CurrentInstrument;
        }
    }

    private void SelectInstrument(Instrument instrument)
    {
        // Clicking the instrument that is already current does nothing; only a different
        // instrument is passed on to StudentManager.
        if (instrument != this.profile.CurrentInstrument)
        {
            StudentManager.SetCurrentInstrument(this.profile, instrument);
        }
    }
}
