/*
 * Lets the player pick a notation style from a menu page. On open it shows either the guitar or
 * the piano button list, depending on InstrumentSettings.GuitarLikeInstrument. The current choice
 * is drawn at full alpha and the rest at 150, and the background is resized per list. A button
 * press goes through UpdateNotationStyle, which applies the choice and closes the page. Closing
 * copies the chosen button's icon onto the pause menu's current-notation button.
 */
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

public class NotationSelectionMenuPage : SimpleMenuPage<NotationSelectionMenuPage>
{
    public Image NotationBackgroundImage;
    public List<PauseMenuModeButton> GuitarNotations;
    public List<PauseMenuModeButton> PianoNotations;
    /// <summary>
    /// Set by Zenject through Initialize. Guitar selection is read from and written to this object,
    /// while piano selection goes through InstrumentSettings.
    /// </summary>
    private NotationManager notationManager;

    /// <summary>
    /// Background heights for the two layouts: the small one for piano and the big one for guitar.
    /// </summary>
    private const int NotationMenuSmall = 480;
    private const int NotationMenuBig = 980;

    private readonly Color32 SelectedNotationColor = new Color32(255, 255, 255, 255);
    /// <summary>
    /// Same white as selected, only at alpha 150, so unselected buttons look dimmed.
    /// </summary>
    private readonly Color32 NotSelectedNotationColor = new Color32(255, 255, 255, 150);

    [Inject]
    public void Initialize(NotationManager notationManager)
    {
        this.notationManager = notationManager;
    }

    protected override void Open()
    {
        base.Open();

        SetupNotationButtons();
    }

    protected override void Close()
    {
        // Runs before base.Close, so the pause menu icon already reflects any choice made on this
        // page.
        UpdateCurrentNotationButton();
        base.Close();
    }

    private void SetupNotationButtons()
    {
        // Each branch hides the other instrument's buttons, so only one list is ever visible.
        if (InstrumentSettings.GuitarLikeInstrument)
        {
            for (int i = 0; i < PianoNotations.Count; i++)
            {
                var notation = PianoNotations[i];
                notation.gameObject.SetActive(false);
            }
            for (int i = 0; i < GuitarNotations.Count; i++)
            {
                var notation = GuitarNotations[i];
                if (notation.GuitarNotation == notationManager.CurrentGuitarNotation)
                {
                    notation.SetElementsColor(SelectedNotationColor);
                }
                else
                {
                    notation.SetElementsColor(NotSelectedNotationColor);
                }
                notation.gameObject.SetActive(true);
            }
            UIUtilities.SetHeight(NotationBackgroundImage.rectTransform, NotationMenuBig);
        }
        else
        {
            for (int i = 0; i < PianoNotations.Count; i++)
            {
                var notation = PianoNotations[i];
                notation.gameObject.SetActive(true);
                if (notation.PianoNotation == InstrumentSettings.CurrentPianoNotation)
                {
                    notation.SetElementsColor(SelectedNotationColor);
                }
                else
                {
                    notation.SetElementsColor(NotSelectedNotationColor);
                }
            }
            for (int i = 0; i < GuitarNotations.Count; i++)
            {
                var notation = GuitarNotations[i];
                notation.gameObject.SetActive(false);
            }
            UIUtilities.SetHeight(NotationBackgroundImage.rectTransform, NotationMenuSmall);
        }
    }

    public void UpdateCurrentNotationButton()
    {
        // Without a pause menu instance there is no icon to update.
        if (MenuPage<PauseMenuPage>.Instance == null) { return; }

        if (InstrumentSettings.GuitarLikeInstrument)
        {
            // The loop does not stop at a match, so if several buttons match, the last one's
            // sprite is kept.
            foreach (var button in GuitarNotations)
            {
                if (button.GuitarNotation == notationManager.CurrentGuitarNotation)
                {
                    MenuPage<PauseMenuPage>.Instance.CurrentNotationButton.ModeIcon.sprite = button.ModeIcon.sprite;
                }
            }
        }
        else
        {
            foreach (var button in PianoNotations)
            {
                if (button.PianoNotation == InstrumentSettings.CurrentPianoNotation)
                {
                    MenuPage<PauseMenuPage>.Instance.CurrentNotationButton.ModeIcon.sprite = button.ModeIcon.sprite;
                }
            }
        }
    }

    public void UpdateNotationStyle(GameObject notationButton)
    {
        // The pressed object must carry a PauseMenuModeButton, whose stored notation is applied.
        PauseMenuModeButton modeButton = notationButton.GetComponent<PauseMenuModeButton>();
        if (!InstrumentSettings.GuitarLikeInstrument)
        {
            InstrumentSettings.SetPianoNotation(modeButton.PianoNotation, true, true);
        }
        else
        {
            notationManager.SetGuitarNotation(modeButton.GuitarNotation);
        }
        // Closing after the change lets UpdateCurrentNotationButton pick up the new notation.
        Close();
    }
}
