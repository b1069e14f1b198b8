/*
 * Updates the troubleshoot page buttons and checkmarks each frame from the scroll view's current
 * page. Update first refreshes currentPage and instrumentType from whichever menu is assigned,
 * checking the input menu first. It then applies rules for each page. Page 0 shows the next-step
 * button, page 1 hides navigation, page 2 steps left for acoustic instruments, and page 3 shows
 * the checkmark for the instrument type. On every other page that checkmark is reset and hidden.
 */
using UnityEngine;

public class TroubleshootMenuController<T> : MonoBehaviour {
    public TransformSnappingScrollView snappingScrollView;
    public GameObject volumeCheckMark;
    public GameObject midiCheckMark;
    public GameObject nextStepButton;
    public TroubleshootInputMenu troubleshootInput;
    public TroubleshootClippingMenu troubleshootClipping;

    public int currentPage;
    private InstrumentType instrumentType;

    void Awake() {
		// The concrete controller type decides which menu supplies the starting instrument type.
		if (typeof(T) == typeof(TroubleshootInputMenuController)) {
			instrumentType = troubleshootInput.instrumentType;	
		}
		else if (typeof(T) == typeof(TroubleshootClippingMenuController)) {
			instrumentType = troubleshootClipping.instrumentType;
		}
    }
	
	private void UpdateCurrentPage() {
        if (troubleshootInput != null){
            currentPage = troubleshootInput.GetCurrentPage();
        }
        else if(troubleshootClipping != null){
           currentPage = troubleshootClipping.GetCurrentPage();
        }
		else {
			currentPage = 0;	
		}
    }
	
	private void UpdateInstrumentType() {
		if (troubleshootInput != null) {
			instrumentType = troubleshootInput.instrumentType;	
		}
		else {
			// Used whenever no input menu is assigned, so at least one of the two menus must be
			// set.
			instrumentType = troubleshootClipping.instrumentType;
		}
	}

    void Update() {
        UpdateCurrentPage();
        UpdateInstrumentType();

        // Each check reads CurrentPage afresh, so a page change made earlier in the same frame
        // affects the later checks.
        if(snappingScrollView.CurrentPage == 0){
            nextStepButton.SetActive(true);
            snappingScrollView.RightButton.gameObject.SetActive(false);
        } 
        if (snappingScrollView.CurrentPage == 1) { //information
            nextStepButton.SetActive(false);
            nextStepButton.gameObject.SetActive(false);
            snappingScrollView.LeftButton.gameObject.SetActive(false);
            snappingScrollView.RightButton.gameObject.SetActive(false);
        }
        if (snappingScrollView.CurrentPage == 2) { //inputLevel
            if (instrumentType == InstrumentType.Acoustic) {
                // With an acoustic instrument, the input-level page triggers a left click on the
                // scroll view.
                snappingScrollView.OnLeftClicked();
            }
            snappingScrollView.LeftButton.gameObject.SetActive(false);
            snappingScrollView.RightButton.gameObject.SetActive(true);
        }
        if(snappingScrollView.CurrentPage == 3) { //result              
            if (instrumentType == InstrumentType.MIDI) {               
                midiCheckMark.gameObject.SetActive(true);
            } else {
                volumeCheckMark.gameObject.SetActive(true);               
            }            
            snappingScrollView.LeftButton.gameObject.SetActive(true);
        } else {            
            // Only the checkmark for the current instrument type is reset; for example, MIDI
            // resets the MIDI checkmark and leaves the volume one as it is.
            switch (instrumentType) {
                case InstrumentType.MIDI:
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
