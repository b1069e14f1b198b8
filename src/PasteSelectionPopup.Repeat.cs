/*
 * Pastes the clipboard at this popup's horizontal position or, on a background click, ends the
 * paste flow on the shared TabEditorCanvas. InjectDependencies must supply the converter before a
 * paste click, because the click maps the popup's local x to a score time. Both click paths
 * destroy the popup.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class PasteSelectionPopup : MonoBehaviour
{
  const float SelectionTweenTime = 0.2f;

  [SerializeField] Image backgroundImage;
  [SerializeField] Button pasteButton;

  public Color ButtonNormalColor;

  CoordsToExerciseTimeConverter coordsToExerciseTimeConverter;


  public void Awake()
  {
    pasteButton.GetComponent<Image>().color = ButtonNormalColor;
    AddEventTriggers();
  }


  public void InjectDependencies(CoordsToExerciseTimeConverter argCoordsToExerciseTimeConverter)
  {
    coordsToExerciseTimeConverter = argCoordsToExerciseTimeConverter;
  }


  public void ShowPasteButton(bool showButton)
  {
    pasteButton.gameObject.SetActive(showButton);
  }

  
  void HandlePasteButtonPointerClick()
  {
    TabEditorCanvas.Instance.PasteClipboardContents(coordsToExerciseTimeConverter.ConvertXPositionToMusicScoreTime(transform.localPosition.x));
    AnimatePasteButtonClickAndClose();
  }


  void ClosePopup()
  {
    GameObject.Destroy(gameObject);
  }


  void AnimatePasteButtonClickAndClose()
  {
    // Destruction waits for OnComplete, so the punch plays out first; 0.2 serves as both the x/y
    // punch strength and the duration.
    pasteButton.transform.DOPunchScale(new Vector3(SelectionTweenTime,SelectionTweenTime), SelectionTweenTime).OnComplete(ClosePopup);
  }

  
  void HandleBackgroundImagePointerClick()
  {
    // Leaving ghost paste and ending the paste flow are separate canvas calls, and the popup
    // closes after either one.
    if(TabEditorCanvas.Instance.IsInPasteMode)
    {
      TabEditorCanvas.Instance.HandleBackFromGhostPaste();
    }
    else
    {
      TabEditorCanvas.Instance.HandlePasteFlowEnded();
    }
    ClosePopup();
  }


  void AddEventTriggers()
  {
    pasteButton.gameObject.AddEventTrigger(UnityEngine.EventSystems.EventTriggerType.PointerClick, HandlePasteButtonPointerClick);
    backgroundImage.gameObject.AddEventTrigger(UnityEngine.EventSystems.EventTriggerType.PointerClick, HandleBackgroundImagePointerClick);
  }
}
