/*
 * A menu page where the user picks a notation style. For guitar-like instruments it shows the
 * guitar notation buttons; otherwise it shows the piano buttons. The current choice is drawn fully
 * opaque and the others semi-transparent. Picking a button sets the notation and hides the page.
 * Closing the page copies the chosen button's icon onto the pause menu's current-notation button,
 * if the pause menu exists.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class NotationSelectionMenuPage : SimpleMenuPage<NotationSelectionMenuPage> {
    /// <summary>
    /// Heights for the background image: the small one fits fewer buttons.
    /// </summary>
    private const int NotationMenuSmall = 480;
    private const int NotationMenuBig = 980;
    
    public Image NotationBackgroundImage;
    public List<PauseMenuModeButton> GuitarNotations;
    public List<PauseMenuModeButton> PianoNotations;
    
    private NotationManager notationManager;
    /// <summary>
    /// Same white, with alpha 255 for the selected button and 150 for the others.
    /// </summary>
    private readonly Color32 SelectedNotationColor = new Color32(255, 255, 255, 255);
    private readonly Color32 NotSelectedNotationColor = new Color32(255, 255, 255, 150);

    /// <summary>
    /// Zenject calls this to supply the manager; the guitar paths read the current guitar notation
    /// from it.
    /// </summary>
    [Zenject.Inject]
    public void Initialize(NotationManager notationManagerReference) {
        notationManager = notationManagerReference;
    }

    protected override void Open() {
        base.Open();
        SetupNotationButtons();
    }

    protected override void Close() {
        // The pause menu icon is updated before the base close runs.
        UpdateCurrentNotationButton();
        base.Close();
    }

    private void SetupNotationButtons() {
        // Guitar branch: piano buttons are hidden and guitar buttons are tinted by selection.
        if (NotationManager.GuitarLikeInstrument) {

            for (var i = 0; i < PianoNotations.Count; ++i) {
                var notation = PianoNotations[i];
                notation.gameObject.SetActive(false);
            }
            
            for (var i = 0; i < GuitarNotations.Count; ++i) {
                var notation = GuitarNotations[i];
                
                if (notation.GuitarNotation == notationManager.CurrentGuitarNotation) {
                    notation.SetElementsColor(SelectedNotationColor);
                } else {
                    notation.SetElementsColor(NotSelectedNotationColor);
                }

                // These two combined notations are hidden when the user has tab access.
                var disableNotation = 
                    notation.GuitarNotation == NotationManager.GuitarNotation.TabAndSheet || 
                    notation.GuitarNotation == NotationManager.GuitarNotation.SheetAndFretboard;
                if (FeatureAccess.HasAccessToTab() && disableNotation) {
                    notation.gameObject.SetActive(false);
                }
                else {
                    notation.gameObject.SetActive(true);
                }
            }

            // With tab access, two buttons are hidden, so the background uses the small height;
            // otherwise the big one.
            if (FeatureAccess.HasAccessToTab()) {
                NotationBackgroundImage.rectTransform.SetHeight(NotationMenuSmall);
            } else {
                NotationBackgroundImage.rectTransform.SetHeight(NotationMenuBig);
            }
            return;
        }

        for (var i = 0; i < PianoNotations.Count; ++i) {
            var notation = PianoNotations[i];
            notation.gameObject.SetActive(true);
            // Piano notation is read from NotationManager; guitar notation comes from
            // notationManager.
            if (notation.PianoNotation == NotationManager.CurrentPianoNotation) {
                notation.SetElementsColor(SelectedNotationColor);
            } else {
                notation.SetElementsColor(NotSelectedNotationColor);
            }
        }
        
        for (var i = 0; i < GuitarNotations.Count; ++i) {
            var notation = GuitarNotations[i];
            notation.gameObject.SetActive(false);
        }
        
        NotationBackgroundImage.rectTransform.SetHeight(NotationMenuSmall);
    }

    public void UpdateCurrentNotationButton() {
        // With no pause menu instance there is no icon to update.
        if (MenuPage<PauseMenuPage>.Instance == null) {
            return;
        }

        if (NotationManager.GuitarLikeInstrument) {
            // The loop does not break, so if several buttons match, the last one's icon is kept.
            foreach (var notation in GuitarNotations) {
                if (notation.GuitarNotation == notationManager.CurrentGuitarNotation) {
                    MenuPage<PauseMenuPage>.Instance.CurrentNotationButton.ModeIcon.sprite = notation.ModeIcon.sprite;
                }
            }
        } else {
            foreach (var notation in PianoNotations) {
                if (notation.PianoNotation == NotationManager.CurrentPianoNotation) {
                    MenuPage<PauseMenuPage>.Instance.CurrentNotationButton.ModeIcon.sprite = notation.ModeIcon.sprite;
                }
            }
        }
    }

    public void UpdateNotationStyle(GameObject notationButton) {
        // Reads the mode button from the clicked object, so the piano or guitar value it carries
        // is used.
        var button = notationButton.GetComponent<PauseMenuModeButton>();
        if (!NotationManager.GuitarLikeInstrument) {
            NotationManager.SetPianoNotation(button.PianoNotation, true, true);
        } else {
            notationManager.SetGuitarNotation(button.GuitarNotation);
        }
        
        Hide();
    }
}
