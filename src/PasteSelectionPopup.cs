/*
 * Offers a paste button over a clickable background, both wired to TabEditorCanvas.Instance. A
 * paste click turns the popup's own local x position into milliseconds through the injected
 * converter and pastes the clipboard at that time. It then punch-scales the button and destroys
 * the popup when the tween ends. A background click leaves the paste flow, backing out of a ghost
 * paste when the canvas is in paste mode, and destroys the popup at once.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PasteSelectionPopup : MonoBehaviour
{
    [SerializeField] private Image backgroundImage;
    [SerializeField] private Button pasteButton;
    public Color ButtonNormalColor;

    private const float SelectionTweenTime = 0.2f;
    private CoordsToExerciseTimeConverter coordsToExerciseTimeConverter;

    public void Awake()
    {
        pasteButton.GetComponent<Image>().color = ButtonNormalColor;
        AddEventTriggers();
    }

    public void InjectDependencies(CoordsToExerciseTimeConverter coordsToExerciseTimeConverter)
    {
        this.coordsToExerciseTimeConverter = coordsToExerciseTimeConverter;
    }

    public void ShowPasteButton(bool show)
    {
        pasteButton.gameObject.SetActive(show);
    }

    private void HandlePasteButtonPointerClick()
    {
        // InjectDependencies must run first, and the paste time depends on where the popup sits
        // horizontally.
        TabEditorCanvas.Instance.PasteClipboardContents(coordsToExerciseTimeConverter.CoordsToMilliseconds(transform.localPosition.x));
        AnimatePasteButtonClickAndClose();
    }

    private void ClosePopup()
    {
        Destroy(gameObject);
    }

    private void AnimatePasteButtonClickAndClose()
    {
        pasteButton.transform.DOPunchScale(new Vector3(SelectionTweenTime, SelectionTweenTime), SelectionTweenTime).
            OnComplete(ClosePopup);
    }

    private void HandleBackgroundImagePointerClick()
    {
        if (TabEditorCanvas.Instance.IsInPasteMode)
        {
            TabEditorCanvas.Instance.HandleBackFromGhostPaste();
        }
        else
        {
            TabEditorCanvas.Instance.HandlePasteFlowEnded();
        }
        ClosePopup();
    }

    private void AddEventTriggers()
    {
        pasteButton.gameObject.AddEventTrigger(EventTriggerType.PointerClick,
                                                  HandlePasteButtonPointerClick);
        backgroundImage.gameObject.AddEventTrigger(EventTriggerType.PointerClick,
                                                      HandleBackgroundImagePointerClick);
    }
}
