/*
 * Drives the troubleshoot page flow each frame: it copies the current page and instrument type
 * from whichever menu is assigned, then shows or hides the next step button, the scroll view's
 * arrows and the volume or MIDI checkmark for pages 0 to 3. Derived controllers push scroll view
 * page changes into the menu, and this Update reads the result back.
 */
using UnityEngine;

public abstract class TroubleshootMenuController<T> : MonoBehaviour
{
    public TransformSnappingScrollView snappingScrollView;
    public GameObject volumeCheckMark;
    public GameObject midiCheckMark;
    public GameObject nextStepButton;
    public TroubleshootInputMenu troubleshootInput;
    public TroubleshootClippingMenu troubleshootClipping;

    //Used for the analytics.
    public int currentPage;

    /// <summary>
    /// Mirror of the menu's instrument type, refreshed every frame by UpdateInstrumentType.
    /// </summary>
    private TroubleshootInstrumentType instrumentType;

    private void Awake()
    {
        if (typeof(T) == typeof(TroubleshootInputMenuController))
        {
            instrumentType = troubleshootInput.instrumentType;
        }
        else if (typeof(T) == typeof(TroubleshootClippingMenuController))
        {
            instrumentType = troubleshootClipping.instrumentType;
        }
    }

    private void UpdateCurrentPage()
    {
        // Input menu takes priority; with neither menu assigned the page falls back to 0.
        if (troubleshootInput != null)
        {
            currentPage = troubleshootInput.GetCurrentPage();
        }
        else if (troubleshootClipping != null)
        {
            currentPage = troubleshootClipping.GetCurrentPage();
        }
        else
        {
            currentPage = 0;
        }
    }

    private void UpdateInstrumentType()
    {
        if(troubleshootInput != null)
        {
            instrumentType = troubleshootInput.instrumentType;
        }
        else
        {
            instrumentType = troubleshootClipping.instrumentType;
        }
    }

    private void Update()
    {
        UpdateCurrentPage();
        UpdateInstrumentType();
        // Page 0 offers the next step button instead of the right arrow.
        if(snappingScrollView.CurrentPage == 0)
        {
            nextStepButton.gameObject.SetActive(true);
            snappingScrollView.RightButton.gameObject.SetActive(false); //Covers the case that the user is on the second page and goes back to the first page.
        }

        // Page 1 hides the next step button and both arrows.
        if(snappingScrollView.CurrentPage == 1)
        {
            nextStepButton.SetActive(false);
            nextStepButton.gameObject.SetActive(false);
            snappingScrollView.LeftButton.gameObject.SetActive(false);
            snappingScrollView.RightButton.gameObject.SetActive(false);
        }

        if (snappingScrollView.CurrentPage == 2)
        {
            if(instrumentType == TroubleshootInstrumentType.Acoustic)
            {
                // Acoustic instruments skip page 2: while it is shown and the type is Acoustic,
                // each frame scrolls back left.
                snappingScrollView.OnLeftClicked();
            }

            snappingScrollView.LeftButton.gameObject.SetActive(false);
            snappingScrollView.RightButton.gameObject.SetActive(true);
        }

        if (snappingScrollView.CurrentPage == 3)
        {
            // MIDI gets its own checkmark; Acoustic and Electric both use the volume checkmark.
            if (instrumentType == TroubleshootInstrumentType.MIDI)
            {
                midiCheckMark.gameObject.SetActive(true);
            }
            else
            {
                volumeCheckMark.gameObject.SetActive(true);
            }
            snappingScrollView.LeftButton.gameObject.SetActive(true);
        }
        else
        {
            // On every other page the matching checkmark is reset and hidden each frame, so
            // returning to page 3 starts it fresh.
            switch (instrumentType)
            {
                case TroubleshootInstrumentType.MIDI:
                    midiCheckMark.GetComponent<MidiCheckmark>().ResetCheckMark();
                    midiCheckMark.gameObject.SetActive(false);
                    break;
                default:
                    volumeCheckMark.GetComponent<SoundLevelCheck>().resetCheckMark();
                    volumeCheckMark.gameObject.SetActive(false);
                    break;
            }
        }
    }
}
